using System;
using System.IO;

namespace Alritec.FTaxBase
{
	internal class LogRotator
	{
		public void RotateLog()
		{
			try
			{
				string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs", "66.log");
				if (File.Exists(path))
				{
					FileInfo fileInfo = new FileInfo(path);
					// 20971520 bytes is 20 × 1024 × 1024. A second rotation on the same day
					// collides on MoveTo and is skipped.
					if (fileInfo.Length > 20971520L)
					{
						fileInfo.MoveTo(path + ".bak" + DateTime.Now.ToString("yyyyMMdd"));
						if (File.Exists(path))
						{
							File.Delete(path);
						}
						File.Create(path).Dispose();
					}
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
