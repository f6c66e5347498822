// Stand-in for the dialer connection library (Fenrorel.Mdn): SDMP messages, read and built, the data field
// categories, the string helpers and the session data dictionary. A message is a header, then fields, each a
// backslash, a two-letter name and a value, e.g. CG:AG:PS\RS1\TKab12.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Fenrorel.Mdn.SDConnection
{
    public enum DataFieldCategory
    {
        CallRecord,
        Script
    }

    public class SoftdialMessage
    {
        private readonly List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();

        public SoftdialMessage(string message)
        {
            Message = message;
            string[] parts = message.Split('\\');
            // The handler key: the header with ':' made '_', so CG:AG:PS is CG_AG_PS and a bare MV stays MV.
            Type = parts[0].Replace(':', '_');
            for (int i = 1; i < parts.Length; i++)
            {
                if (parts[i].Length >= 2)
                {
                    _fields.Add(new KeyValuePair<string, string>(parts[i].Substring(0, 2), parts[i].Substring(2)));
                }
            }
        }

        public string Message { get; private set; }

        public string Type { get; private set; }

        public string GetString(string name)
        {
            foreach (KeyValuePair<string, string> field in _fields)
            {
                if (field.Key == name)
                {
                    return field.Value;
                }
            }
            return null;
        }

        public bool GetBoolean(string name)
        {
            string value = GetString(name);
            return value != null && value != "0" && !string.Equals(value, "false", StringComparison.OrdinalIgnoreCase);
        }

        public bool GetParam(string name, out int value)
        {
            return int.TryParse(GetString(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
        }

        public bool GetParam(string name, out string value)
        {
            value = GetString(name);
            return value != null;
        }

        public void GetMandatoryParam(string name, out int value)
        {
            if (!GetParam(name, out value))
            {
                throw new FormatException(string.Format("Message {0} has no numeric {1} field", Type, name));
            }
        }
    }

    public class SoftdialMessageBuilder
    {
        private const int DefaultMaxLength = 4096;
        private readonly StringBuilder _text;
        private readonly int _maxLength;

        public SoftdialMessageBuilder(string header) : this(header, DefaultMaxLength)
        {
        }

        public SoftdialMessageBuilder(string header, int maxLength)
        {
            _text = new StringBuilder(header);
            _maxLength = maxLength;
        }

        /// <summary>Appends the field and its value; an empty value gives the bare field, a null one nothing.</summary>
        public void Add(string field, string value)
        {
            if (value != null)
            {
                Append(field + value);
            }
        }

        /// <summary>Flags: the bare field when true, nothing when false.</summary>
        public void Add(string field, bool value)
        {
            if (value)
            {
                Append(field);
            }
        }

        public void Add(string field, int value)
        {
            Append(field + value.ToString(CultureInfo.InvariantCulture));
        }

        public void Add(string field, double value)
        {
            Append(field + value.ToString(CultureInfo.InvariantCulture));
        }

        private void Append(string text)
        {
            if (_text.Length + text.Length > _maxLength)
            {
                throw new InvalidOperationException(string.Format("Message exceeds its limit of {0} characters", _maxLength));
            }
            _text.Append(text);
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public static implicit operator string(SoftdialMessageBuilder builder)
        {
            return builder.ToString();
        }
    }
}

namespace Fenrorel.Mdn.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>The message with its DT value replaced by its length, e.g. \DT(LEN:123).</summary>
        public static string CompressDTparam(this string message)
        {
            return Regex.Replace(message, @"\\DT([^\\]*)", m => string.Format("\\DT(LEN:{0})", m.Groups[1].Length));
        }
    }
}

namespace Fenrorel.Mdn2
{
    /// <summary>The session's variables; script variables are kept under "var_" + name.</summary>
    public class SessionDataDictionary : System.Collections.Generic.Dictionary<string, string>
    {
    }
}
