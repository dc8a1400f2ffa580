using System;
using System.Collections.Generic;
using System.Text;
using Formatting = Newtonsoft.Json.Formatting;
using JsonConvert = Newtonsoft.Json.JsonConvert;
using JsonSerializerSettings = Newtonsoft.Json.JsonSerializerSettings;
using NullValueHandling = Newtonsoft.Json.NullValueHandling;

namespace gc_commons {

    /// <summary>
    /// Represents IRL data. Use to build GC commands, view and edit irl information like frequency, repeat, preamble length.
    /// </summary>
    public class Code {

        /// <summary>
        /// The list of pulse pairs that constitute the code.
        /// </summary>
        public List<Tuple<int, int>> body;

        /// <summary>
        /// iTach IRL connector address
        /// </summary>
        public int connector { get; set; }

        /// <summary>
        /// iTach IRL module address
        /// </summary>
        public int module { get; set; }

        /// <summary>
        /// The assigned code.
        /// </summary>
        public int sequence { get; set; }

        /// <summary>
        /// The number of repeats of this code when sent.
        /// </summary>
        public int repeat { get; set; }

        /// <summary>
        /// IR frequency in Hertz.
        /// </summary>
        public int frequency { get; set; }

        /// <summary>
        /// The number of numbers in the body that belong to the Preamble.
        /// This should be an even number, and cannot exceed the total body size.
        /// When outputting to various codes, the preamble does not include a header.
        /// </summary>
        public int preambleLength { get; set; }

        /// <summary>
        /// Create a new code skeleton. You must set all parameters and pulse pairs.
        /// </summary>
        public Code() {
            // The default of 1 is odd, and toHttpModel counts in steps of 2, so by default no
            // preamble is split off.
            preambleLength = 1;
            body = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// The counter counts numbers, two per pair. With preambleLength 4, the first two pairs go
        /// to preamble and the rest to irCode.
        /// </summary>
        public HttpModels.Flex.Code toHttpModel() {

            HttpModels.Flex.Code code = new HttpModels.Flex.Code();
            code.frequency = this.frequency;
            code.repeat = this.repeat;
            StringBuilder builder = new StringBuilder("");
            int count = 0;
            foreach (Tuple<int, int> p in this.body) {
                if (count == this.preambleLength) {
                    code.preamble = builder.ToString();
                    if (!String.IsNullOrWhiteSpace(code.preamble)) {
                        // Drops the leading comma left by the append pattern.
                        code.preamble = code.preamble.Substring(1);
                    }                    
                    builder = new StringBuilder("");
                }
                builder.Append(",").Append(p.Item1).Append(",").Append(p.Item2);
                count = count + 2;
            }
            // The body must hold at least one pair, or Substring(1) on an empty string throws.
            code.irCode = builder.ToString().Substring(1);
            code.setIrPort(connector);
            return code;
        }

        /// <summary>
        /// Alter the last gap pulse to a different value.
        /// Note: The value is frequency dependent.
        /// </summary>
        /// <param name="gap">The replacement gap pulse duration.</param>
        public void SetEndGap(int gap) {
            // Get the last item
            Tuple<int, int> tuple = body[body.Count - 1];
            // Only the off time is replaced; the on time is kept. An empty body throws.
            body[body.Count - 1] = new Tuple<int, int>(tuple.Item1, gap);
        }

        /// <summary>
        /// Threshold in the units of the body values, chosen by frequency band. For example, 38000
        /// Hz falls through to 300.
        /// </summary>
        public int calculateDefaultGapThreshold() {

            if (frequency > 400000) {
                return 8000;
            } else if (frequency > 300000) {
                return 3000;
            } else if (frequency > 200000) {
                return 2000;
            } else if (frequency > 100000) {
                return 1000;
            }
            return 300;
        }

        /// <summary>
        /// The preamble ends before the first pair whose on or off time reaches the threshold. If
        /// no such pair exists, or it is the last pair, preambleLength stays unchanged.
        /// </summary>
        public void useDefaultPreambleLength() {
            int threshold = calculateDefaultGapThreshold();
            int index = body.Count;
            // Find the item that exceeds the threshold pair query
            for (int x = 0; x < body.Count; x++) {
                if (body[x].Item1 >= threshold || body[x].Item2 >= threshold) {
                    // It is this index. We want to rotate after this index.
                    index = x;
                    break;
                }
            }
            if (index < (body.Count - 1)) {
                preambleLength = index*2;
            }
        }

        /// <summary>
        /// Adjust where the end of the body portion is. 
        /// Cannot continue to repeat prior to the end of the body portion.
        /// </summary>
        /// <param name="milliseconds"></param>
        public void AdjustEndGapTo(int milliseconds) {
            // Integer division happens first. For example, 38500 Hz and 20 ms gives 38 × 20 = 760.
            // Frequencies below 1000 give a gap of 0.
            int gap = (frequency/1000)*milliseconds;
            SetEndGap(gap);
        }

        /// <summary>
        /// Returns a String representation of the Code header, used in all output formats.
        /// Actual format: sendir,module:connector,sequence,frequency,repeat,offset
        /// The offset is the preambleLength+1. Which is a little confusing. The +1 accounts for the tailing comma which is ignored in GC.  
        /// </summary>
        /// <returns></returns>
        public string GCPreambleString() {
            // The offset is preambleLength + 1, so 4 is written as 5.
            return String.Format("sendir,{0}:{1},{2},{3},{4},{5}", module, connector, sequence, frequency, repeat, (preambleLength + 1));
        }

        /// <summary>
        /// Returns a String representation, though pulse pairs are now encoded.
        /// Actual format: [sendir,module:connector,sequence,frequency,repeat,offset],[code,code,code,...]
        /// </summary>
        /// <returns></returns>
        public string ToStringGCCompressed() {
            // The first 15 distinct pairs get the letters A to O, and later repeats are written as
            // the letter alone. A comma is skipped after a letter, so pairs
            // (1,2),(3,4),(1,2),(3,4) end in ",1,2,3,4AB". Once O is used, new pairs are always
            // written in full.
            StringBuilder builder = new StringBuilder(GCPreambleString());
            Dictionary<String, char> dictionary = new Dictionary<string, char>();
            char currentCode = 'A';
            bool afterLetter = false;
            foreach (Tuple<int, int> pair in body) {
                string code = String.Format("{0},{1}", pair.Item1, pair.Item2);
                if (dictionary.ContainsKey(code)) {
                    builder.Append(dictionary[code]);
                    afterLetter = true;
                } else {
                    if (currentCode <= 'O') {
                        dictionary.Add(code, currentCode);
                        currentCode++;
                    }
                    if (!afterLetter) {
                        builder.Append(",");
                    }
                    builder.Append(code);
                    afterLetter = false;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns a String representation, the underlying actual GC governed format.
        /// Actual format: [sendir,module:connector,sequence,frequency,repeat,offset],[code,code,code,...]
        /// </summary>
        /// <returns></returns>
        public string ToStringGC() {
            StringBuilder builder = new StringBuilder(GCPreambleString());
            foreach (Tuple<int, int> pair in body) {
                builder.Append(",").Append(pair.Item1).Append(",").Append(pair.Item2);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Return hex representation
        /// </summary>
        /// <returns></returns>
        public string ToStringHex() {
            StringBuilder builder = new StringBuilder("0000");
            builder.Append(" ");
            // For example, 38000 Hz gives 41450 / 380 = 109, written as 006D. Frequencies below
            // 100 divide by zero.
            int freq = 41450/(frequency/100);
            builder.Append(freq.ToString("X04"));
            int offset = preambleLength/2;
            builder.Append(" ");
            builder.Append(offset.ToString("X04"));
            builder.Append(" ");
            // This counts pairs after the preamble, following the preamble pair count.
            builder.Append((body.Count - offset).ToString("X04"));
            foreach (Tuple<int, int> pair in body) {
                builder.Append(" ");
                builder.Append(pair.Item1.ToString("X04"));
                builder.Append(" ");
                builder.Append(pair.Item2.ToString("X04"));
            }
            return builder.ToString();
        }

        /// <summary>
        /// Return a string representation of this code in Flex JSON format.
        /// </summary>
        /// <returns></returns>
        public String ToStringJson(bool prettyprint = false) {
            HttpModels.Flex.Code code = toHttpModel();
            if (prettyprint) {
                // Null fields are left out of the JSON.
                return JsonConvert.SerializeObject(code, Formatting.Indented, new JsonSerializerSettings {
                    NullValueHandling = NullValueHandling.Ignore
                });
            } else {
                return JsonConvert.SerializeObject(code, new JsonSerializerSettings {
                    NullValueHandling = NullValueHandling.Ignore
                });
            }           
        }
    }
}
