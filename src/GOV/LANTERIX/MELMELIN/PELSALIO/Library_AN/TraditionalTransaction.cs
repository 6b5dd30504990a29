using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library.TestResults;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Fields;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.Records;
using static GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN.RecordTypeInfo;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.Library_AN
{
    /// <summary>
    /// A transaction in traditional encoding: its records, the bytes last parsed and the results of
    /// the last test.
    /// </summary>
    public class TraditionalTransaction
    {
        public List<TraditionalRecord> Records { get; set; } = new List<TraditionalRecord>();

        /// <summary>The bytes last parsed; Write() does not change them.</summary>
        public byte[] Data { get; set; }

        public List<TestResult> Results { get; set; } = new List<TestResult>();

        /// <summary>Null when the last Parse succeeded; else why it failed.</summary>
        public string ParseError { get; set; }

        [XmlIgnore]
        public RecordTypeInfo RecInfo { get; } = new RecordTypeInfo();

        public bool ModifiedInEditor { get; set; }

        /// <summary>
        /// The user-defined fields (Type-2 fields after 2.002, fields 200 to 998 of the other tagged
        /// records) with the structure they now have, as "2.005:2,1" (items per subfield).
        /// </summary>
        [XmlIgnore]
        public List<string> UserDefinedFieldDataOverrides { get; } = new List<string>();

        /// <summary>The bytes from where the last Parse stopped; empty after a clean parse.</summary>
        private byte[] _unparsed = new byte[0];

        /// <summary>
        /// Reads the records. Never throws on bad data: sets ParseError, keeps the records read
        /// before the fault and the bytes from the fault on, which Write() gives back. A tagged
        /// record whose x.001 does not end it on an FS is cut at its FS.
        /// </summary>
        public void Parse(byte[] data)
        {
            Data = data;
            Records.Clear();
            ParseError = null;
            _unparsed = new byte[0];
            try
            {
                ParseRecords(data ?? new byte[0]);
            }
            catch (Exception e)
            {
                ParseError = $"Record {Records.Count + 1}: {e.Message}";
                _unparsed = data?.Skip(Records.Sum(r => r.Data.Length)).ToArray() ?? new byte[0];
            }
        }

        private void ParseRecords(byte[] d)
        {
            if (d.Length == 0) throw new FormatException("there are no bytes.");
            var toc = new List<(int Type, int Idc)>();
            var pos = 0;
            while (pos < d.Length)
            {
                int type, end;
                if (TraditionalRecord.TagAt(d, pos, out type, out _, out _))
                {
                    end = TaggedEnd(d, pos);
                }
                else
                {
                    if (pos == 0) throw new FormatException("the first record is not a tagged Type-1 record.");
                    type = BinaryType(toc, d, pos);
                    var length = pos + 4 <= d.Length ? TraditionalRecord.BigEndianValue(d, pos, 4) : 0;
                    if (pos + 4 > d.Length || length > d.Length - pos)
                        throw new FormatException($"the Type-{type} record's length {length} runs past the end of the file ({d.Length - pos} bytes left).");
                    end = pos + (int)length;
                }
                if (pos == 0 && type != 1) throw new FormatException("the first record is not a Type-1 record.");
                var record = new TraditionalRecord { RecordType = type, Data = d.Skip(pos).Take(end - pos).ToArray() };
                record.Parse();
                Records.Add(record);
                if (pos == 0) toc = ReadToc(record);
                pos = end;
            }
        }

        /// <summary>The end of the tagged record at pos: where x.001 says if an FS is there; else its FS.</summary>
        private static int TaggedEnd(byte[] d, int pos)
        {
            var gs = Array.IndexOf(d, GS, pos);
            TraditionalRecord.TagAt(d, pos, out _, out var number, out var colon);
            if (number == 1 && gs > colon && int.TryParse(System.Text.Encoding.ASCII.GetString(d, colon, gs - colon), out var length)
                && length > 0 && length <= d.Length - pos && d[pos + length - 1] == FS)
                return pos + length;
            // x.001 is wrong: text fields hold no FS, so the first FS ends the record unless field 999
            // (raw bytes) comes first; then the FS must be followed by the file's end or a tag.
            for (var i = pos; i < d.Length; i++)
            {
                if (d[i] == FS) return i + 1;
                if ((i == pos || d[i - 1] == GS) && TraditionalRecord.TagAt(d, i, out _, out var n, out _) && n == 999)
                {
                    for (var j = i; j < d.Length; j++)
                    {
                        if (d[j] == FS && (j + 1 == d.Length || TraditionalRecord.TagAt(d, j + 1, out _, out _, out _))) return j + 1;
                    }
                    break;
                }
            }
            throw new FormatException("the record has no end (FS); the file may be truncated.");
        }

        /// <summary>The binary type from 1.003: the entry at this record's place, else the binary entry with its IDC.</summary>
        private int BinaryType(List<(int Type, int Idc)> toc, byte[] d, int pos)
        {
            var index = Records.Count;
            if (index < toc.Count && IsBinary(toc[index].Type)) return toc[index].Type;
            var idc = pos + 4 < d.Length ? d[pos + 4] : -1;
            var entry = toc.Skip(1).FirstOrDefault(t => IsBinary(t.Type) && t.Idc == idc);
            if (entry.Type != 0 && index < toc.Count) return entry.Type;
            throw new FormatException(index < toc.Count
                ? "the record is neither tagged nor a binary record that 1.003 lists."
                : $"{d.Length - pos} bytes follow the last record that 1.003 lists.");
        }

        /// <summary>1.003 as (type, IDC) per record, the Type-1 record first; empty if unreadable.</summary>
        internal static List<(int Type, int Idc)> ReadToc(TraditionalRecord type1)
        {
            var toc = new List<(int, int)> { (1, 0) };
            var field = type1.GetField(3);
            if (field == null) return toc;
            foreach (var sub in field.SubFields.Skip(1))
            {
                var items = sub.InformationItems;
                if (items.Count < 2 || !int.TryParse(items[0].Value, out var type) || !int.TryParse(items[1].Value, out var idc))
                    return new List<(int, int)> { (1, 0) };
                toc.Add((type, idc));
            }
            return toc;
        }

        /// <summary>The records' bytes as their fields give them now, then the bytes the last Parse did not read.</summary>
        public byte[] Write()
        {
            return Records.SelectMany(r => r.Write()).Concat(_unparsed).ToArray();
        }

        /// <summary>Sets every record's length field to its real length.</summary>
        public void AutoFix()
        {
            Records.ForEach(r => r.AutoFix());
        }

        /// <summary>Rebuilds 1.003 from the records present; parses the written bytes again when asked.</summary>
        public void AutoFixTocTable(bool reinitializeTransaction)
        {
            var field = Records.FirstOrDefault()?.GetField(3) ?? Records.FirstOrDefault()?.AddField(3);
            if (field == null) return;
            field.SubFields = new List<SubField> { Entry("1", (Records.Count - 1).ToString()) };
            field.SubFields.AddRange(Records.Skip(1).Select(r => Entry(r.RecordType.ToString(), IdcText(r))));
            if (reinitializeTransaction) Parse(Write());
        }

        private static SubField Entry(string type, string idc)
        {
            return new SubField
            {
                InformationItems = new List<InformationItem>
                {
                    new InformationItem { Value = type, ParentFieldNumber = 3 },
                    new InformationItem { Value = idc, ParentFieldNumber = 3 },
                },
            };
        }

        internal static string IdcText(TraditionalRecord record)
        {
            var item = record.GetField(2)?.SubFields.FirstOrDefault()?.InformationItems.FirstOrDefault();
            if (item == null) return string.Empty;
            return record.IsBinary ? (item.Data.Length > 0 ? item.Data[0] : 0).ToString("00") : item.Value;
        }

        /// <summary>Drops the results of the last test.</summary>
        public void Clear()
        {
            Results.Clear();
        }

        /// <summary>
        /// Lists the user-defined fields with their present structure (after the user changed a
        /// field's subfields or items), so that their data are taken as the user shaped them.
        /// </summary>
        public void GenerateUserDefinedFieldDataOverrideList()
        {
            UserDefinedFieldDataOverrides.Clear();
            UserDefinedFieldDataOverrides.AddRange(Records.Where(r => !r.IsBinary).SelectMany(r => r.Fields)
                .Where(f => f.RecordType == 2 ? f.FieldNumber > 2 : f.FieldNumber >= 200 && f.FieldNumber <= 998)
                .Select(f => $"{f.Name}:{string.Join(",", f.SubFields.Select(s => s.InformationItems.Count))}"));
        }

        /// <summary>
        /// Appends a minimal record (x.001, x.002 IDC = next free; a binary record: its header with
        /// zeros), then rebuilds 1.003 and fixes the lengths.
        /// </summary>
        public TraditionalRecord AddRecord(int recordType)
        {
            var idc = Records.Skip(1).Select(r => int.TryParse(IdcText(r), out var i) ? i : -1).DefaultIfEmpty(-1).Max() + 1;
            var record = new TraditionalRecord { RecordType = recordType };
            if (IsBinary(recordType))
            {
                var header = BinaryHeaders[recordType].SelectMany(h => new byte[h.Size]).ToArray();
                header[4] = (byte)idc;
                record.Data = header;
                record.Parse();
            }
            else
            {
                record.AddField(1);
                record.AddField(2).SetText(idc.ToString("00"));
            }
            Records.Add(record);
            AutoFixTocTable(false);
            AutoFix();
            record.Data = record.Write().ToArray();
            return record;
        }
    }
}
