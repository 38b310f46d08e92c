// Stand-in for the XGetoptCS command-line parser, written from its callers in src/.
namespace XGetoptCS
{
	/// <summary>
	/// getopt-style parser over the arguments of Main (index 0 is the first argument).
	/// </summary>
	public class XGetopt
	{
		private int pos;

		public string Optarg { get; private set; } = string.Empty;

		public int Optind { get; private set; }

		/// <summary>
		/// Returns the next option letter, '?' for an unknown letter or a missing value, and
		/// (char)0 at the first argument that is not an option (left in Optarg) or at the end.
		/// </summary>
		public char Getopt(int argc, string[] args, string optstring)
		{
			Optarg = string.Empty;
			if (pos == 0)
			{
				if (Optind >= argc)
					return (char)0;
				string arg = args[Optind];
				if (arg.Length < 2 || arg[0] != '-')
				{
					Optarg = arg;
					return (char)0;
				}
				pos = 1;
			}
			string cur = args[Optind];
			char c = cur[pos++];
			int i = optstring.IndexOf(c);
			bool takesValue = i >= 0 && i + 1 < optstring.Length && optstring[i + 1] == ':';
			if (pos >= cur.Length || takesValue)
			{
				Optind++;
				if (takesValue && pos < cur.Length)
					Optarg = cur.Substring(pos);
				else if (takesValue && Optind < argc)
					Optarg = args[Optind++];
				else if (takesValue)
					c = '?';
				pos = 0;
			}
			return (i < 0 || c == ':') ? '?' : c;
		}
	}
}
