/*
 * Declares enumerations for the app's screens, quiz modes and review filters.
 */
namespace QuizTrialApplication
{
    public enum AppScreen { Login, MainMenu, Settings, Quiz, Result, Review }
    public enum QuizMode { Learning, Test, Review }
    public enum ReviewFilter { All, Incorrect, Marked }
}
