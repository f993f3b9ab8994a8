namespace Alleza.Tool
{
	/// <summary>
	/// AstBoolCount の概要の説明．
	/// </summary>
	/// <remarks>
	/// 例えば、Boolean結果のエラーチェックをした際に、結果が正常であったかどうかを、
	/// カウントする時に便利です。
	/// </remarks>
	public class AstBoolCount
	{
		/// <summary>
		///　<c>AstBoolCount</c> のカウントをリセットする。
		/// </summary>
		public void Reset()
		{
			mintTrueCount = 0;
			mintFalseCount = 0;
		}

		/// <summary>
		/// パラメタ用プロパティ: 値を累計する
		/// </summary>
		/// <value>
		///	書き込み専用
		/// </value>
		public bool Entry
		{
			// Write-only. Each assignment adds one to exactly one counter, so TrueCount +
			// FalseCount equals the number of assignments since the last Reset.
			set
			{
				if (value)
					mintTrueCount++;
				else
					mintFalseCount++;
			}
		}

		/// <summary>
		///	読み取り専用プロパティ: 値がTrueのものの累計
		/// </summary>
		/// <value>
		/// 読み取り専用
		/// </value>
		public int TrueCount
		{
			get { return mintTrueCount; }
		}

		/// <summary>
		///	読み取り専用プロパティ: 値がFalseのものの累計
		/// </summary>
		/// <value>
		/// 読み取り専用
		/// </value>
		public int FalseCount
		{
			get { return mintFalseCount; }
		}

		private int mintTrueCount = 0;
		private int mintFalseCount = 0;
	}
}
