/*
 * Decrypts an exam file line by line with a key built from the password, and returns the text. The
 * first nonblank line is a header: it must name the same exam code as the file name and carry the
 * same username and password as the caller, and it is never added to the output. Decrypt is a
 * byte-at-a-time stream cipher over shared 16-bit state. For each letter pair it calls Assemble,
 * which runs Code eight times to build a mask in _inter, and it then folds each plaintext byte
 * back into the key. The decrypted text then has basic LaTeX turned into Unicode, with IMAGE[...]
 * tags shielded from that rewrite.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace QuizTrialApplication
{
    public class VB6Cipher
    {
        /// <summary>
        /// Decrypt, Assemble and Code share these fields, so calls on one instance must not
        /// overlap; Decrypt resets the state at the start of every call.
        /// </summary>
        private ushort _si;
        private ushort _x1a2;
        private ushort _i;
        private ushort _inter;
        /// <summary>
        /// Each entry holds one key character's code unit, and after each decrypted byte every
        /// entry is XORed with that byte.
        /// </summary>
        private ushort[] _key = new ushort[16];
        private ushort[] _x1a0 = new ushort[8];
        
        public static string DecryptFile(string filePath, string username, string password)
        {
            // The password is extended with a fixed suffix and cut to 16 characters, so an
            // 8-character password keeps only the suffix's first 8 characters.
            string masterKey = password + "Gy6vl0QaxlXexLYR";
            if (masterKey.Length > 16) masterKey = masterKey.Substring(0, 16);

            VB6Cipher cipher = new VB6Cipher();
            string[] lines = File.ReadAllLines(filePath);
            if (lines.Length == 0) throw new InvalidOperationException("The file is empty.");

            StringBuilder sb = new StringBuilder();
            // Marks that the next nonblank line is the header.
            bool first = true;

            // Extract clean exam code from filePath (e.g., "2000-17-A-P101B-K2602-026-Part1.txt" -> "2000-17-A-P101B-K2602-026")
            string fileCode = GetSanitizedExamCode(filePath);

            foreach (string line in lines)
            {
                // Blank lines are skipped entirely, so they can neither be the header nor become
                // empty output lines.
                string cleanedLine = line.Trim();
                if (string.IsNullOrEmpty(cleanedLine)) continue;

                if (first)
                {
                    first = false;
                    string decryptedHeader = cipher.Decrypt(cleanedLine, masterKey);
                    // Quotes are stripped before splitting, and empty fields are dropped, so
                    // "a,,b" gives two parts.
                    string cleanHeader = decryptedHeader.Replace("\"", "").Replace("'", "").Trim();
                    string[] parts = cleanHeader.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    // The exam code is the first field and the username and password are the last
                    // two, so any fields between them are ignored.
                    if (parts.Length < 3) throw new FormatException("Invalid header format.");

                    string headerCode = parts[0].Trim();
                    if (!string.Equals(headerCode, fileCode, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException($"Exam Access Denied. File code mismatch: Expected {headerCode} but found {fileCode}.");
                    }

                    string rawUsernameInHeader = parts[parts.Length - 2].Trim();
                    string rawPasswordInHeader = parts[parts.Length - 1].Trim();

                    // Anything outside printable ASCII 0x20–0x7E is removed before comparing, so
                    // stray decrypted bytes don't spoil the match.
                    string usernameInHeader = Regex.Replace(rawUsernameInHeader, @"[^\x20-\x7E]", "");
                    string passwordInHeader = Regex.Replace(rawPasswordInHeader, @"[^\x20-\x7E]", "");

                    // Username matching ignores case; password matching is exact.
                    if (!string.Equals(username.Trim(), usernameInHeader, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(password.Trim(), passwordInHeader, StringComparison.Ordinal))
                    {
                        throw new UnauthorizedAccessException("Invalid username or password.");
                    }
                }
                else
                {
                    // Each body line decrypts independently, because Decrypt starts from fresh
                    // state every call.
                    sb.AppendLine(cipher.Decrypt(cleanedLine, masterKey));
                }
            }
            // Removes the newline left by the last AppendLine.
            return sb.ToString().TrimEnd();
        }

        private static string GetSanitizedExamCode(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return string.Empty;
            string code = Path.GetFileNameWithoutExtension(filePath);
            // Only a trailing "-PartN" is cut, so "Exam-Part12.TXT" gives "Exam", while
            // "Exam-part3-x.txt" stays "Exam-part3-x".
            code = Regex.Replace(code, @"-Part\d+$", "", RegexOptions.IgnoreCase);
            return code;
        }

        private void Code()
        {
            ushort a = (ushort)((_x1a2 + _i) & 0xFFFF);
            ushort b = _x1a0[_i];
            ushort highWord = 346;
            ushort multiplier = 20021;

            // After these swaps _si holds the state word _x1a0[_i], b holds _x1a2 + _i, and a
            // holds the previous _si.
            ushort temp = b; b = _si; _si = temp;
            temp = b; b = a; a = temp;

            if (b != 0) b = (ushort)((b * multiplier) & 0xFFFF);
            // highWord now holds b times the multiplier (or 0), and b holds 346.
            temp = b; b = highWord; highWord = temp;

            if (b != 0)
            {
                b = (ushort)((b * _si) & 0xFFFF);
                highWord = (ushort)((b + highWord) & 0xFFFF);
            }

            // _si keeps 346 times the state word for the next call, while b goes back to the state
            // word to be multiplied and incremented.
            temp = b; b = _si; _si = temp;
            b = (ushort)((b * multiplier) & 0xFFFF);
            a = (ushort)((highWord + a) & 0xFFFF);
            b = (ushort)((b + 1) & 0xFFFF);

            // Every result is truncated to 16 bits; the mask accumulates b XOR a, and _i moves to
            // the next state word.
            _x1a2 = a;
            _x1a0[_i] = b;
            _inter = (ushort)(_inter ^ (b ^ a));
            _i = (ushort)((_i + 1) & 0xFFFF);
        }

        private void Assemble()
        {
            // Each round packs two key characters into one word, e.g. 'A','B' gives 65*256+66 =
            // 16706, XORs it with the previous word, and runs Code on it. _inter starts at 0 so
            // the mask reflects only this byte.
            _inter = 0;
            _x1a0[0] = (ushort)(_key[0] * 256 + _key[1]);
            Code();
            _x1a0[1] = (ushort)(_x1a0[0] ^ (_key[2] * 256 + _key[3]));
            Code();
            _x1a0[2] = (ushort)(_x1a0[1] ^ (_key[4] * 256 + _key[5]));
            Code();
            _x1a0[3] = (ushort)(_x1a0[2] ^ (_key[6] * 256 + _key[7]));
            Code();
            _x1a0[4] = (ushort)(_x1a0[3] ^ (_key[8] * 256 + _key[9]));
            Code();
            _x1a0[5] = (ushort)(_x1a0[4] ^ (_key[10] * 256 + _key[11]));
            Code();
            _x1a0[6] = (ushort)(_x1a0[5] ^ (_key[12] * 256 + _key[13]));
            Code();
            _x1a0[7] = (ushort)(_x1a0[6] ^ (_key[14] * 256 + _key[15]));
            Code();
            // _si and _x1a2 carry over to the next byte, but the word index restarts at 0.
            _i = 0;
        }

        public string Decrypt(string input, string encryptionKey)
        {
            _si = 0; _x1a2 = 0; _i = 0;
            // A key shorter than 16 characters leaves the remaining entries at 0.
            Array.Clear(_key, 0, _key.Length);

            int keyLength = Math.Min(encryptionKey.Length, _key.Length);
            for (int i = 0; i < keyLength; i++) _key[i] = encryptionKey[i];

            List<byte> result = new List<byte>();
            int inputLength = input.Length;

            // Each byte is two letters 'a'–'p', one nibble each, so "bc" gives (1<<4)+2 = 18; an
            // odd trailing character is dropped.
            for (int pos = 0; pos < inputLength; pos += 2)
            {
                if (pos + 1 >= inputLength) break;
                int val1 = input[pos] - 97;
                int val2 = input[pos + 1] - 97;

                // An invalid pair yields '?' without advancing the cipher state or the key.
                if (val1 < 0 || val1 > 15 || val2 < 0 || val2 > 15)
                {
                    result.Add(63);
                    continue;
                }

                byte encryptedByte = (byte)((val1 << 4) + val2);
                Assemble();

                // The mask is the high byte XOR the low byte, e.g. _inter 0x1234 gives 0x12^0x34 =
                // 0x26.
                ushort high = (ushort)(_inter / 256);
                ushort low = (ushort)(_inter % 256);
                ushort mask = (ushort)(high ^ low);
                byte decryptedByte = (byte)(encryptedByte ^ mask);

                // Because the plaintext is fed back into the key, one wrong byte changes every
                // later mask on the line.
                for (int idx = 0; idx < _key.Length; idx++) _key[idx] ^= decryptedByte;
                result.Add(decryptedByte);
            }

            // The bytes decode as UTF-8, so one character may span several pairs.
            return ConvertBasicLatexWithImageProtection(Encoding.UTF8.GetString(result.ToArray()));
        }

        private static string ConvertBasicLatexWithImageProtection(string textToConvert)
        {
            List<string> imgs = new List<string>();
            int imgCount = 0;
            string markerPrefix = "___IMAGEMARKER_";

            // Each IMAGE[...] tag up to its first "]" becomes a numbered marker so the LaTeX
            // rewrite cannot alter it. The search restarts from the beginning, which is fine
            // because markers no longer contain "IMAGE[". An unclosed tag stops the scan.
            int startIdx = textToConvert.IndexOf("IMAGE[");
            while (startIdx != -1)
            {
                int endIdx = textToConvert.IndexOf("]", startIdx);
                if (endIdx == -1) break;

                string imgTag = textToConvert.Substring(startIdx, endIdx - startIdx + 1);
                string marker = markerPrefix + imgCount++ + "___";
                imgs.Add(imgTag);

                textToConvert = textToConvert.Remove(startIdx, imgTag.Length).Insert(startIdx, marker);
                startIdx = textToConvert.IndexOf("IMAGE[");
            }

            string processed = ConvertBasicLatex(textToConvert);

            // The markers contain no backslash or braces, so they pass through the conversion
            // unchanged and are restored in order.
            for (int i = 0; i < imgs.Count; i++)
            {
                string marker = markerPrefix + i + "___";
                processed = processed.Replace(marker, imgs[i]);
            }

            return processed;
        }

        private static string ConvertBasicLatex(string text)
        {
            var symbolMap = new[]
            {
                new {Mk="\\leq", Un="≤"}, new {Mk="\\geq", Un="≥"}, new {Mk="\\left", Un=""}, new {Mk="\\right", Un=""},
                new {Mk="\\alpha", Un="α"}, new {Mk="\\beta", Un="β"}, new {Mk="\\gamma", Un="γ"}, new {Mk="\\delta", Un="δ"}, new {Mk="\\epsilon", Un="ε"},
                new {Mk="\\pi", Un="π"}, new {Mk="\\sigma", Un="σ"}, new {Mk="\\phi", Un="φ"}, new {Mk="\\mu", Un="μ"}, new {Mk="\\omega", Un="ω"},
                new {Mk="\\lambda", Un="λ"}, new {Mk="\\theta", Un="θ"}, new {Mk="\\sum", Un="Σ"}, new {Mk="\\prod", Un="Π"}, new {Mk="\\pm", Un="±"},
                new {Mk="\\times", Un="×"}, new {Mk="\\cdot", Un="·"}, new {Mk="\\div", Un="÷"}, new {Mk="\\le", Un="≤"}, new {Mk="\\ge", Un="≥"},
                new {Mk="\\neq", Un="≠"}, new {Mk="\\approx", Un="≈"}, new {Mk="\\propto", Un="∝"}, new {Mk="\\infty", Un="∞"}, new {Mk="\\equiv", Un="≡"},
                new {Mk="\\sin", Un="sin"}, new {Mk="\\cos", Un="cos"}, new {Mk="\\tan", Un="tan"}, new {Mk="\\csc", Un="csc"}, new {Mk="\\sec", Un="sec"},
                new {Mk="\\cot", Un="cot"}, new {Mk="\\log", Un="log"}, new {Mk="\\ln", Un="ln"}, new {Mk="^{2}", Un="²"}, new {Mk="^{3}", Un="³"},
                new {Mk="\\degree", Un="°"}, new {Mk="\\deg", Un="°"}
            };

            // Order matters: longer commands precede their prefixes, e.g. \leq before \le, or
            // "\leq" would become "≤q".
            foreach (var m in symbolMap) text = text.Replace(m.Mk, m.Un);

            // "\frac{a}{b}" becomes "(a}{b}", then "(a)/(b}", and the final brace swap makes
            // "(a)/(b)".
            text = text.Replace("\\sqrt{", "√(");
            text = text.Replace("\\frac{", "(");
            text = text.Replace("\\frac", "(");
            text = text.Replace("}{", ")/(");
            // Keeps the content of text wrappers; the plain replaces below drop any openings left
            // without a closing brace.
            text = Regex.Replace(text, @"\\(?:mathrm|text|textbf|textit)\{([^}]*)\}", "$1");
            text = text.Replace("\\mathrm{", "");
            text = text.Replace("\\text{", "");
            text = text.Replace("\\textbf{", "");
            text = text.Replace("\\textit{", "");
            text = text.Replace("\\(", "").Replace("\\)", "");
            text = text.Replace("\\,", " ").Replace("\\quad", "  ").Replace("\\qquad", "   ").Replace("\\ ", " ");
            // Leftover backslashes vanish and braces become parentheses, e.g. "x^{n}" becomes
            // "x^(n)".
            text = text.Replace("\\", "").Replace("}", ")").Replace("{", "(");

            return text;
        }
    }
}
