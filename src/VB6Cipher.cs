using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace QuizTrialApplication
{
    /// <summary>
    /// Decrypts exam files line by line with a 16-bit keyed stream cipher, then turns basic LaTeX
    /// into plain text.
    /// </summary>
    public class VB6Cipher
    {
        private ushort _si;
        private ushort _x1a2;
        private ushort _i;
        private ushort _Inter;
        private ushort[] _cle = new ushort[16];
        private ushort[] _x1a0 = new ushort[8];
        
        public static string DecryptFile(string filePath, string username, string password)
        {
            // Only the first 16 characters are used as the key, so longer passwords contribute
            // just their first 16.
            string masterKey = password + "Gy6vl0QaxlXexLYR";
            if (masterKey.Length > 16) masterKey = masterKey.Substring(0, 16);

            VB6Cipher cipher = new VB6Cipher();
            string[] lines = File.ReadAllLines(filePath);
            if (lines.Length == 0) throw new InvalidOperationException("The file is empty.");

            StringBuilder sb = new StringBuilder();
            bool first = true;

            // Extract clean exam code from filePath (e.g., "2000-17-A-P101B-K2602-026-Part1.txt" -> "2000-17-A-P101B-K2602-026")
            string se = GetSanitizedExamCode(filePath);

            foreach (string line in lines)
            {
                string cleanedLine = line.Trim();
                // Blank lines are skipped; a file holding only blank lines never reaches the
                // header check and returns an empty string.
                if (string.IsNullOrEmpty(cleanedLine)) continue;

                // The first non-empty line is the header: exam code first, username and password
                // as the last two fields, with any middle fields ignored.
                if (first)
                {
                    first = false;
                    string decryptedHeader = cipher.Decrypt(cleanedLine, masterKey);
                    string cleanHeader = decryptedHeader.Replace("\"", "").Replace("'", "").Trim();
                    // Quotes are stripped before splitting, and empty fields are dropped, so
                    // indexes count only non-empty fields.
                    string[] parts = cleanHeader.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                    if (parts.Length < 3) throw new FormatException("Invalid header format.");

                    string le = parts[0].Trim();
                    if (!string.Equals(le, se, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new InvalidOperationException($"Exam Access Denied. File code mismatch: Expected {le} but found {se}.");
                    }

                    string rawUsernameInHeader = parts[parts.Length - 2].Trim();
                    string rawPasswordInHeader = parts[parts.Length - 1].Trim();

                    // Non-printable characters are removed so stray decrypted bytes cannot break
                    // the comparison.
                    string identifyInHeader = Regex.Replace(rawUsernameInHeader, @"[^\x20-\x7E]", "");
                    string accessInHeader = Regex.Replace(rawPasswordInHeader, @"[^\x20-\x7E]", "");

                    // Usernames compare case-insensitively; passwords must match exactly.
                    if (!string.Equals(username.Trim(), identifyInHeader, StringComparison.OrdinalIgnoreCase) ||
                        !string.Equals(password.Trim(), accessInHeader, StringComparison.Ordinal))
                    {
                        throw new UnauthorizedAccessException("Invalid username or password.");
                    }
                }
                else
                {
                    sb.AppendLine(cipher.Decrypt(cleanedLine, masterKey));
                }
            }
            // Drops the newline left by the final AppendLine.
            return sb.ToString().TrimEnd();
        }

        private static string GetSanitizedExamCode(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return string.Empty;
            string code = Path.GetFileNameWithoutExtension(filePath);
            code = Regex.Replace(code, @"-Part\d+$", "", RegexOptions.IgnoreCase);
            return code;
        }

        /// <summary>
        /// Runs one mixing round on slot _i, feeds it into _Inter, and advances _i; all arithmetic
        /// wraps at 16 bits.
        /// </summary>
        private void Code()
        {
            ushort a = (ushort)((_x1a2 + _i) & 0xFFFF);
            ushort b = _x1a0[_i];
            ushort num1_1 = 346;
            ushort num2_1 = 20021;

            ushort temp = b; b = _si; _si = temp;
            temp = b; b = a; a = temp;

            if (b != 0) b = (ushort)((b * num2_1) & 0xFFFF);
            temp = b; b = num1_1; num1_1 = temp;

            if (b != 0)
            {
                b = (ushort)((b * _si) & 0xFFFF);
                num1_1 = (ushort)((b + num1_1) & 0xFFFF);
            }

            temp = b; b = _si; _si = temp;
            b = (ushort)((b * num2_1) & 0xFFFF);
            a = (ushort)((num1_1 + a) & 0xFFFF);
            b = (ushort)((b + 1) & 0xFFFF);

            _x1a2 = a;
            _x1a0[_i] = b;
            _Inter = (ushort)(_Inter ^ (ushort)(b ^ a));
            _i = (ushort)((_i + 1) & 0xFFFF);
        }

        /// <summary>
        /// Runs eight rounds, each seeding its slot from the previous slot XOR the next key pair.
        /// Every slot is written before Code reads it, so _x1a0 needs no clearing.
        /// </summary>
        private void Assemble()
        {
            _Inter = 0;
            _x1a0[0] = (ushort)(_cle[0] * 256 + _cle[1]);
            Code();
            _x1a0[1] = (ushort)(_x1a0[0] ^ (_cle[2] * 256 + _cle[3]));
            Code();
            _x1a0[2] = (ushort)(_x1a0[1] ^ (_cle[4] * 256 + _cle[5]));
            Code();
            _x1a0[3] = (ushort)(_x1a0[2] ^ (_cle[6] * 256 + _cle[7]));
            Code();
            _x1a0[4] = (ushort)(_x1a0[3] ^ (_cle[8] * 256 + _cle[9]));
            Code();
            _x1a0[5] = (ushort)(_x1a0[4] ^ (_cle[10] * 256 + _cle[11]));
            Code();
            _x1a0[6] = (ushort)(_x1a0[5] ^ (_cle[12] * 256 + _cle[13]));
            Code();
            _x1a0[7] = (ushort)(_x1a0[6] ^ (_cle[14] * 256 + _cle[15]));
            Code();
            _i = 0;
        }

        public string Decrypt(string str_Input, string str_encKey)
        {
            // State is reset on each call, so every line decrypts independently of the others.
            _si = 0; _x1a2 = 0; _i = 0;
            Array.Clear(_cle, 0, _cle.Length);

            int key_len = Math.Min(str_encKey.Length, 16);
            for (int i = 0; i < key_len; i++) _cle[i] = (ushort)str_encKey[i];

            List<byte> result = new List<byte>();
            int input_len = str_Input.Length;

            for (int pos = 0; pos < input_len; pos += 2)
            {
                // An odd trailing character is ignored.
                if (pos + 1 >= input_len) break;
                // Each letter from 'a' to 'p' encodes one nibble, so "bc" gives 1*16+2 = 18.
                int val1 = str_Input[pos] - 97;
                int val2 = str_Input[pos + 1] - 97;

                if (val1 < 0 || val1 > 15 || val2 < 0 || val2 > 15)
                {
                    // Invalid pairs yield '?' without advancing the keystream or changing the key.
                    result.Add(63);
                    continue;
                }

                byte byte_val = (byte)((val1 << 4) + val2);
                Assemble();

                // Folds _Inter to one byte, e.g. 0x1234 gives 0x12^0x34 = 0x26.
                ushort high = (ushort)(_Inter / 256);
                ushort low = (ushort)(_Inter % 256);
                ushort img = (ushort)(high ^ low);
                byte final_byte = (byte)(byte_val ^ img);

                // Each output byte is XORed into the whole key, so every later byte depends on all
                // earlier ones.
                for (int idx = 0; idx < _cle.Length; idx++) _cle[idx] ^= final_byte;
                result.Add(final_byte);
            }

            // The decrypted bytes are treated as UTF-8.
            return ConvertBasicLatexWithImageProtection(Encoding.UTF8.GetString(result.ToArray()));
        }

        private static string ConvertBasicLatexWithImageProtection(string inputText)
        {
            List<string> imgs = new List<string>();
            string textToConvert = inputText;
            int imgCount = 0;
            string wmPrefix = "___IMAGEMARKER_";

            // IMAGE[...] tags are swapped for placeholders so LaTeX conversion cannot alter their
            // backslashes or brackets.
            int startIdx = textToConvert.IndexOf("IMAGE[");
            while (startIdx != -1)
            {
                int endIdx = textToConvert.IndexOf("]", startIdx);
                // An unterminated tag stops the scan, and the rest of the text is converted
                // unchanged.
                if (endIdx == -1) break;

                string imgTag = textToConvert.Substring(startIdx, endIdx - startIdx + 1);
                string wmStr = wmPrefix + imgCount++ + "___";
                imgs.Add(imgTag);

                textToConvert = textToConvert.Remove(startIdx, imgTag.Length).Insert(startIdx, wmStr);
                startIdx = textToConvert.IndexOf("IMAGE[");
            }

            string processed = ConvertBasicLatex(textToConvert);

            for (int i = 0; i < imgs.Count; i++)
            {
                string wmStr = wmPrefix + i + "___";
                processed = processed.Replace(wmStr, imgs[i]);
            }

            return processed;
        }

        private static string ConvertBasicLatex(string inputText)
        {
            string text = inputText;
            var greekMap = new[]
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

            // Order matters: "\left" and "\leq" must come before "\le", and "\degree" before
            // "\deg", or the shorter match corrupts the longer one.
            foreach (var m in greekMap) text = text.Replace(m.Mk, m.Un);

            text = text.Replace("\\sqrt{", "√(");
            text = text.Replace("\\frac{", "(");
            text = text.Replace("\\frac", "(");
            // Together with the brace mapping below, "\frac{1}{2}" becomes "(1)/(2)".
            text = text.Replace("}{", ")/(");
            text = Regex.Replace(text, @"\\(?:mathrm|text|textbf|textit)\{([^}]*)\}", "$1");
            text = text.Replace("\\mathrm{", "");
            text = text.Replace("\\text{", "");
            text = text.Replace("\\textbf{", "");
            text = text.Replace("\\textit{", "");
            text = text.Replace("\\(", "").Replace("\\)", "");
            text = text.Replace("\\,", " ").Replace("\\quad", "  ").Replace("\\qquad", "   ").Replace("\\ ", " ");
            // Must run last, since earlier patterns depend on backslashes and braces still being
            // present.
            text = text.Replace("\\", "").Replace("}", ")").Replace("{", "(");

            return text;
        }
    }
}
