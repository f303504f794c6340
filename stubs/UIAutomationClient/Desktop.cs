// A stand-in for UI Automation: the windows of the stand-in desktop (stubs/win32, libwin32.so), read as one snapshot.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace System.Windows.Automation
{
	internal sealed class Win
	{
		public int Hwnd, Parent, Pid, L, T, R, B;
		public bool Focus, Hidden, Disabled, Password;
		public string Id, Cls, Text;
	}

	internal sealed class Snapshot
	{
		public int Stamp;
		public readonly List<Win> All = new List<Win>();
		public readonly Dictionary<int, Win> ByHwnd = new Dictionary<int, Win>();

		public Win Find(int hwnd)
		{
			Win w;
			return ByHwnd.TryGetValue(hwnd, out w) ? w : null;
		}

		public List<Win> Children(int hwnd)
		{
			List<Win> list = new List<Win>();
			foreach (Win w in All)
				if (w.Parent == hwnd)
					list.Add(w);
			return list;
		}

		// Whether hwnd lies below ancestor (0 = the desktop) in this snapshot.
		public bool IsBelow(int hwnd, int ancestor)
		{
			Win w = Find(hwnd);
			for (int depth = 0; w != null && depth < 64; depth++)
			{
				if (w.Parent == ancestor)
					return true;
				w = Find(w.Parent);
			}
			return false;
		}
	}

	internal static class Desktop
	{
		[DllImport("user32.dll")]
		static extern int mita_dump(byte[] buffer, int size, int known, out int stamp);

		[DllImport("user32.dll")]
		internal static extern int mita_from_point(int x, int y);

		static Snapshot last;
		static byte[] buf = new byte[1 << 16];
		static readonly object gate = new object();

		// The desktop as it is now (read again when the file changed).
		internal static Snapshot Now()
		{
			lock (gate)
			{
				int stamp, n;
				while ((n = mita_dump(buf, buf.Length, last == null ? 0 : last.Stamp, out stamp)) > buf.Length)
					buf = new byte[n];
				if (n < 0)
					return last;
				Snapshot s = new Snapshot();
				s.Stamp = stamp;
				foreach (string line in Encoding.UTF8.GetString(buf, 0, n).Split('\n'))
				{
					string[] f = line.Split(new char[] { '\t' }, 11);
					if (f.Length < 11)
						continue;
					Win w = new Win();
					w.Hwnd = int.Parse(f[0]);
					w.Parent = int.Parse(f[1]);
					w.Pid = int.Parse(f[2]);
					w.Id = f[3];
					w.Cls = f[4];
					w.L = int.Parse(f[5]);
					w.T = int.Parse(f[6]);
					w.R = int.Parse(f[7]);
					w.B = int.Parse(f[8]);
					int flags = int.Parse(f[9]);
					w.Focus = (flags & 1) != 0;
					w.Hidden = (flags & 2) != 0;
					w.Disabled = (flags & 4) != 0;
					w.Password = (flags & 8) != 0;
					w.Text = f[10];
					s.All.Add(w);
					s.ByHwnd[w.Hwnd] = w;
				}
				last = s;
				return s;
			}
		}
	}
}
