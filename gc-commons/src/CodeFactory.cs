using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace gc_commons {

    /// <summary>
    /// Reads Code objects back from the text forms that Code writes.
    /// </summary>
    public class CodeFactory {

        /// <summary>
        /// Reads sendir,module:connector,sequence,frequency,repeat,offset,on,off,... as
        /// Code.ToStringGC writes it. Text before "sendir" and line ends are ignored.
        /// </summary>
        public static Code BuildFromGCFormat(string gcString) {
            string body;
            Code code = ReadHeader(gcString, out body);
            List<int> values = new List<int>();
            if (body != null) {
                foreach (string value in body.Split(',')) {
                    values.Add(ReadNumber(value, gcString));
                }
            }
            if (values.Count % 2 != 0) {
                throw new UnrecognizedCodeFormatException("Odd number of pulse values: " + gcString);
            }
            for (int x = 0; x < values.Count; x += 2) {
                code.body.Add(new Tuple<int, int>(values[x], values[x + 1]));
            }
            return code;
        }

        /// <summary>
        /// Reads the form Code.ToStringGCCompressed writes: the letters A to O stand for the first
        /// 15 distinct pairs, in order of first appearance, and no comma follows a letter.
        /// </summary>
        public static Code BuildFromGCCompressedFormat(string gcString) {
            string body;
            Code code = ReadHeader(gcString, out body);
            Dictionary<char, Tuple<int, int>> letters = new Dictionary<char, Tuple<int, int>>();
            char currentCode = 'A';
            List<int> pending = new List<int>();
            foreach (Match token in Regex.Matches(body ?? "", "[A-O]|[^,A-O]+")) {
                if (token.Value.Length == 1 && token.Value[0] >= 'A' && token.Value[0] <= 'O') {
                    if (pending.Count != 0 || !letters.ContainsKey(token.Value[0])) {
                        throw new UnrecognizedCodeFormatException("Unexpected " + token.Value + ": " + gcString);
                    }
                    code.body.Add(letters[token.Value[0]]);
                    continue;
                }
                pending.Add(ReadNumber(token.Value, gcString));
                if (pending.Count == 2) {
                    Tuple<int, int> pair = new Tuple<int, int>(pending[0], pending[1]);
                    if (currentCode <= 'O' && !letters.ContainsValue(pair)) {
                        letters.Add(currentCode, pair);
                        currentCode++;
                    }
                    code.body.Add(pair);
                    pending.Clear();
                }
            }
            if (pending.Count != 0) {
                throw new UnrecognizedCodeFormatException("Odd number of pulse values: " + gcString);
            }
            return code;
        }

        /// <summary>
        /// Fills a Code from the six header fields and hands back the rest of the text, or null
        /// when there is none. The offset is preambleLength + 1, as GCPreambleString writes it.
        /// </summary>
        private static Code ReadHeader(string gcString, out string body) {
            int start = gcString.IndexOf("sendir");
            if (start < 0) {
                throw new UnrecognizedCodeFormatException("No sendir command: " + gcString);
            }
            string[] fields = Regex.Replace(gcString.Substring(start), "[\r\n]", "").Split(new[] { ',' }, 7);
            string[] address = fields.Length > 1 ? fields[1].Split(':') : new string[0];
            if (fields[0] != "sendir" || fields.Length < 6 || address.Length != 2) {
                throw new UnrecognizedCodeFormatException("Bad sendir header: " + gcString);
            }
            Code code = new Code();
            code.module = ReadNumber(address[0], gcString);
            code.connector = ReadNumber(address[1], gcString);
            code.sequence = ReadNumber(fields[2], gcString);
            code.frequency = ReadNumber(fields[3], gcString);
            code.repeat = ReadNumber(fields[4], gcString);
            code.preambleLength = ReadNumber(fields[5], gcString) - 1;
            body = fields.Length > 6 ? fields[6] : null;
            return code;
        }

        private static int ReadNumber(string value, string gcString) {
            int number;
            if (!int.TryParse(value.Trim(), out number)) {
                throw new UnrecognizedCodeFormatException("Not a number: '" + value + "' in " + gcString);
            }
            return number;
        }
    }
}
