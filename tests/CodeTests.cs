/*
 * Checks Code's text forms and timing edits. GC and compressed GC text must read back through
 * CodeFactory to the same pairs and preamble length, and learned lines must reach the right
 * reader. Malformed headers and bodies must throw, the hex and JSON output must match, end-gap and
 * preamble edits must give the expected values, and CodeFormatter.AnalyzeIRL must lay out a
 * repeating code as expected. Every code shares one fixed header, so only the frequency and the
 * pulse pairs differ.
 */
using System;
using System.Linq;
using gc_commons;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CodeTests
    {
        /// <summary>
        /// Takes the values two at a time as on/off pairs, so it needs an even count. The header is
        /// module 1, connector 2, sequence 7, repeat 3 and a preamble of 4 values.
        /// </summary>
        private static Code MakeCode(int frequency, params int[] values)
        {
            var code = new Code { module = 1, connector = 2, sequence = 7, frequency = frequency, repeat = 3, preambleLength = 4 };
            for (int x = 0; x < values.Length; x += 2)
            {
                code.body.Add(Tuple.Create(values[x], values[x + 1]));
            }
            return code;
        }

        /// <summary>
        /// Tuples compare by value, so the bodies match when every pair matches in order.
        /// </summary>
        private static void AssertSameCode(Code expected, Code actual)
        {
            Assert.Equal(expected.ToStringGC(), actual.ToStringGC());
            Assert.Equal(expected.preambleLength, actual.preambleLength);
            Assert.Equal(expected.body, actual.body);
        }

        [Fact]
        public void GCAndCompressedTextReadBackToTheSameCode()
        {
            // 17 distinct pairs, so the last two get no letter, then repeats of lettered and
            // unlettered pairs.
            var values = Enumerable.Range(1, 17).SelectMany(n => new[] { n, 100 + n }).ToList();
            // Pairs 1 and 2 repeat as letters A and B. Pair 16 has no letter, and pair 15, the
            // fifteenth distinct pair, is O. Pair 17 has no letter, and pair 1 comes back as A.
            values.AddRange(new[] { 1, 101, 2, 102, 16, 116, 15, 115, 17, 117, 1, 101 });
            var code = MakeCode(38000, values.ToArray());

            string compressed = code.ToStringGCCompressed();
            // Unlettered pairs are written in full. No comma separates a letter from the text on
            // either side of it, as in 117AB16 and 116O17.
            Assert.EndsWith(",17,117AB16,116O17,117A", compressed);
            AssertSameCode(code, CodeFactory.BuildFromGCFormat(code.ToStringGC()));
            AssertSameCode(code, CodeFactory.BuildFromGCCompressedFormat(compressed));
            // The reader subtracts 1 from the offset field, so getting 4 back shows that
            // ToStringGC wrote 5.
            Assert.Equal(4, CodeFactory.BuildFromGCFormat(code.ToStringGC()).preambleLength);
        }

        [Fact]
        public void LearnedLinesPickTheirReader()
        {
            // The bracketed form is read as compressed: A and B expand to the pairs 10,20 and
            // 30,40, and the line end is dropped.
            Code compressed = CodeFormatter.CodeFromLearnedCommand("GC-IRL[sendir,1:1,0,38000,1,1],[10,20,30,40AB]\r\n");
            Assert.Equal("sendir,1:1,0,38000,1,1,10,20,30,40,10,20,30,40", compressed.ToStringGC());
            // The connector prefix, the trailing comma and the carriage return leave no trace in
            // the GC text.
            Code plain = CodeFormatter.CodeFromLearnedCommand("1:1 sendir,1:1,0,40000,2,3,5,6,7,8,\r");
            Assert.Equal("sendir,1:1,0,40000,2,3,5,6,7,8", plain.ToStringGC());
            Assert.Null(CodeFormatter.CodeFromLearnedCommand("completeir,1:1,0\r"));
        }

        [Fact]
        public void MalformedTextThrows()
        {
            // In order: no sendir at all, only five header fields, no colon in module:connector, a
            // non-number in the header, and three pulse values.
            string[] gc = { "getversion", "sendir,1:1,1,38000,1", "sendir,1,1,38000,1,1,2,3", "sendir,1:1,x,38000,1,1,2,3", "sendir,1:1,1,38000,1,1,2,3,4" };
            foreach (string text in gc)
            {
                Assert.Throws<UnrecognizedCodeFormatException>(() => CodeFactory.BuildFromGCFormat(text));
            }
            // In order: B is used before any second pair has defined it, A follows the unpaired 4,
            // and 3Z is taken as one token and fails to parse as a number.
            string[] compressed = { "sendir,1:1,1,38000,1,1,2,3B", "sendir,1:1,1,38000,1,1,2,3,4A", "sendir,1:1,1,38000,1,1,2,3Z" };
            foreach (string text in compressed)
            {
                Assert.Throws<UnrecognizedCodeFormatException>(() => CodeFactory.BuildFromGCCompressedFormat(text));
            }
        }

        [Fact]
        public void HexAndJsonForms()
        {
            var code = MakeCode(38000, 343, 171, 21, 64, 21, 21, 21, 1500);
            // The first pulse values show up in hex: 343 as 0157 and 171 as 00AB.
            Assert.StartsWith("0000 006D 0002 0002 0157 00AB", code.ToStringHex());

            JObject json = JObject.Parse(code.ToStringJson());
            // preambleLength counts values, not pairs: the first four numbers form the preamble
            // and the rest form irCode.
            Assert.Equal("343,171,21,64", (string)json["preamble"]);
            Assert.Equal("21,21,21,1500", (string)json["irCode"]);
            Assert.Equal(38000, (int)json["frequency"]);
            Assert.Equal(3, (int)json["repeat"]);
        }

        [Fact]
        public void EditingTheTiming()
        {
            var code = MakeCode(38500, 21, 21, 21, 64, 21, 1500, 21, 21, 21, 1500);
            // The four values before the first 21,1500 pair become the preamble.
            code.useDefaultPreambleLength();
            Assert.Equal(4, code.preambleLength);
            // Only the last pair's off time changes: at 38500 Hz an end gap of 20 turns 1500 into
            // 760.
            code.AdjustEndGapTo(20);
            Assert.Equal(Tuple.Create(21, 760), code.body.Last());

            // A long pulse only in the last pair leaves the preamble as it was.
            var tail = MakeCode(38000, 21, 21, 21, 64, 21, 1500);
            tail.preambleLength = 2;
            tail.useDefaultPreambleLength();
            Assert.Equal(2, tail.preambleLength);
        }

        [Fact]
        public void AnalyzeLaysOutARepeatingCode()
        {
            var code = MakeCode(38000, 343, 171, 21, 21, 21, 64, 21, 1500, 21, 21, 21, 64, 21, 1500, 21, 21, 21, 64, 21, 1500);
            code.preambleLength = 2;
            // A 343,171 preamble is followed by three identical runs that each end in a 1500 gap.
            CodeFormat format = CodeFormatter.AnalyzeIRL(code, 300);

            // The header shows repeat 3 and offset 3, which is preambleLength 2 plus 1.
            Assert.Equal("sendir,1:2,7,38000,3,3,", format.GetFirstLine());
            Assert.Equal("343,171,", format.GetPreamble());
            Assert.Equal(3, format.Lines.Count);
            Assert.Equal(3, format.Gaps.Count);
            Assert.Equal("21,21,21,64,21,1500,", format.GetLine(0));
            Assert.True(format.LinesAreEqual(0, 1));
            // A null code is rejected with the format exception.
            Assert.Throws<UnrecognizedCodeFormatException>(() => CodeFormatter.AnalyzeIRL(null, 300));
        }
    }
}
