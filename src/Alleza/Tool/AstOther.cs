using System;
using System.Windows.Forms;

namespace Alleza.Tool
{
	/// <summary>
	/// AstOther の概要の説明
	/// </summary>
	public class AstOther
	{

		/// <summary>
		///     指定した時間、一時停止する
		/// </summary>
		/// <param name="milliSecond">
		///		一時停止する時間(1/1,000秒単位)のミリ秒
		/// </param>
		/// <param name="withDoEvents">
		///		一時停止中に Application.DoEvents メソッドを呼び出す場合は
		///		true そうでない場合は false を渡す
		/// </param>
		public static void Pause(long milliSecond, bool withDoEvents)
		{
			// ミリ秒をticksに単位変換する
			long stopTime = milliSecond * TimeSpan.TicksPerMillisecond;
			
			// Spins on DateTime.Now until the span has passed, so zero or a negative value returns
			// at once. Without DoEvents the UI thread handles no messages meanwhile.
			long lastTime = System.DateTime.Now.Ticks;
			while(true)
			{
				// 経過時間
				long diff = System.DateTime.Now.Ticks - lastTime;

				if ( diff >= stopTime )
					break;
					
				if ( withDoEvents )
					Application.DoEvents();
			}
		}
	}
}
