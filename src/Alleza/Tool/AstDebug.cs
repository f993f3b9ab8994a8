using System;

namespace Alleza.Tool
{
	/// <summary>
	/// AstDebug の概要の説明
	/// </summary>
	public class AstDebug
	{
		/// <summary>
		///	 コンソールにラベルと現在の時刻の Ticks をデバッグ出力する
		/// </summary>
		/// <param name="label">時刻を出力する際の表示ラベル</param>
		public static void ConsoleWriteTicks(string label)
		{
			// Ticks are 100-nanosecond units, so dividing the difference between two outputs by
			// 10,000 gives milliseconds.
			Console.Write(
				label + ":"
				+ "\t"
				+ DateTime.Now.Ticks.ToString() + "\r\n");
		}
	}
}
