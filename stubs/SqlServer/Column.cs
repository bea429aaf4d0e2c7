// SQL Server stand-in (see Program.cs): one result column in TDS form, its type taken from the
// declared SQLite type, or for an expression from its values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServerStub
{
    class Column
    {
        enum Kind { Int, BigInt, Decimal, Float, DateTime, Text }
        readonly string name;
        readonly Kind kind;
        readonly byte scale;

        public Column(string name, string declared, List<object[]> rows, int index)
        {
            this.name = name;
            string d = (declared ?? "").ToLowerInvariant();
            Match m = Regex.Match(d, @"^(decimal|numeric)\s*\(\s*\d+\s*,\s*(\d+)\s*\)");
            if (d.Contains("bigint")) kind = Kind.BigInt;
            else if (d.Contains("int")) kind = Kind.Int;
            else if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money"))
            {
                kind = Kind.Decimal;
                scale = (byte)(m.Success ? int.Parse(m.Groups[2].Value) : d.Contains("money") ? 4 : 0);
            }
            else if (d.Contains("date") || d.Contains("time")) kind = Kind.DateTime;
            else if (d.Contains("real") || d.Contains("float") || d.Contains("double")) kind = Kind.Float;
            else if (d != "") kind = Kind.Text;
            else
            {
                object first = rows.Find(r => !(r[index] is DBNull) && r[index] != null)?[index];
                kind = first is long || first is int ? Kind.BigInt
                    : first is double || first is float ? Kind.Float
                    : first is decimal ? Kind.Decimal
                    : first is DateTime ? Kind.DateTime : Kind.Text;
                if (kind == Kind.Decimal) scale = 4;
            }
        }

        public void WriteMetadata(BinaryWriter w)
        {
            w.Write(0);                 // user type
            w.Write((ushort)0x0001);    // flags: nullable
            switch (kind)
            {
                case Kind.Int: w.Write(new byte[] { 0x26, 4 }); break;
                case Kind.BigInt: w.Write(new byte[] { 0x26, 8 }); break;
                case Kind.Decimal: w.Write(new byte[] { 0x6A, 17, 38, scale }); break;
                case Kind.Float: w.Write(new byte[] { 0x6D, 8 }); break;
                case Kind.DateTime: w.Write(new byte[] { 0x6F, 8 }); break;
                default: w.Write(new byte[] { 0xE7, 0x40, 0x1F, 0x09, 0x04, 0xD0, 0x00, 0x34 }); break;
            }
            w.Write((byte)name.Length);
            w.Write(Encoding.Unicode.GetBytes(name));
        }

        public void WriteValue(BinaryWriter w, object value)
        {
            bool isNull = value == null || value is DBNull;
            if (kind == Kind.Text)
            {
                if (isNull) { w.Write((ushort)0xFFFF); return; }
                string s = value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(value);
                if (s.Length > 4000) s = s.Substring(0, 4000);
                w.Write((ushort)(s.Length * 2));
                w.Write(Encoding.Unicode.GetBytes(s));
                return;
            }
            if (isNull) { w.Write((byte)0); return; }
            switch (kind)
            {
                case Kind.Int: w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                case Kind.BigInt: w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
                case Kind.Float: w.Write((byte)8); w.Write(Convert.ToDouble(value)); break;
                case Kind.DateTime:
                    DateTime t = value is DateTime ? (DateTime)value : DateTime.Parse(value.ToString());
                    w.Write((byte)8);
                    w.Write((t.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case Kind.Decimal:
                    decimal d = Convert.ToDecimal(value);
                    decimal whole = Math.Round(Math.Abs(d) * (decimal)Math.Pow(10, scale));
                    int[] bits = decimal.GetBits(whole);
                    w.Write((byte)17);
                    w.Write((byte)(d < 0 ? 0 : 1));
                    w.Write(bits[0]); w.Write(bits[1]); w.Write(bits[2]); w.Write(0);
                    break;
            }
        }
    }
}
