using System;
using System.Globalization;
using System.Text;

/// <summary>
/// printf-style formatting in the invariant culture: %d, %s, %f with an optional zero flag, width
/// and precision (%02d, %.2f), and %% for a percent sign. Everything else, such as the ^ colour
/// codes of the text meshes, is copied as it is.
/// </summary>
public static class Sprintf
{
	public static string s(string format, params object[] args) {
		StringBuilder builder = new StringBuilder();
		int next = 0;

		for (int i = 0; i < format.Length; i++) {
			char ch = format[i];
			if (ch != '%' || i + 1 >= format.Length) {
				builder.Append(ch);
				continue;
			}

			int start = i++;
			bool zero = format[i] == '0';
			int width = 0;
			int precision = -1;
			while (i < format.Length && char.IsDigit(format[i])) {
				width = width * 10 + (format[i++] - '0');
			}
			if (i < format.Length && format[i] == '.') {
				precision = 0;
				while (++i < format.Length && char.IsDigit(format[i])) {
					precision = precision * 10 + (format[i] - '0');
				}
			}

			char spec = i < format.Length ? format[i] : ' ';
			string text;
			if (spec == '%') {
				text = "%";
			} else if ((spec == 'd' || spec == 's' || spec == 'f') && args != null && next < args.Length) {
				object arg = args[next++];
				if (spec == 'd') {
					text = Convert.ToInt64(arg, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
				} else if (spec == 'f') {
					text = Convert.ToDouble(arg, CultureInfo.InvariantCulture).ToString("F" + (precision < 0 ? 6 : precision), CultureInfo.InvariantCulture);
				} else {
					text = arg == null ? "null" : Convert.ToString(arg, CultureInfo.InvariantCulture);
				}
				text = text.PadLeft(width, zero ? '0' : ' ');
			} else {
				// an unknown specifier or a missing argument stays in the text
				i = Math.Min(i, format.Length - 1);
				text = format.Substring(start, i - start + 1);
			}
			builder.Append(text);
		}

		return builder.ToString();
	}
}
