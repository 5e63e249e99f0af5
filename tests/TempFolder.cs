using System;
using System.IO;

namespace Tests
{
	/// <summary>
	/// Gives each test a folder of its own, removed afterwards
	/// </summary>
	public class TempFolder : IDisposable
	{
		protected string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

		public TempFolder()
		{
			Directory.CreateDirectory(folder);
		}

		public virtual void Dispose()
		{
			Directory.Delete(folder, true);
		}
	}
}
