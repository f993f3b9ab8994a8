using System;

namespace Alleza.Tool
{
	/// <summary>
	/// AstArray の概要の説明．
	/// </summary>
	public class AstArray
	{
		/// <summary>
		/// <paramref name="targetArray" /> の配列長を <paramref name="newLength" /> に変更する
		/// </summary>
		/// <param name="targetArray">配列長を変更したい int 配列。</param>
		/// <param name="newLength">新しい配列長。</param>
		/// <returns>配列長を変更した int 配列</returns>
		public static int[] ConvertArrayLength(int[] targetArray, int newLength)
		{
			// Allocated before the null check, so a null source still yields newLength default
			// values. A negative newLength throws here.
			int[] aryResult = new int[newLength];

			if (targetArray == null)
			{
				// 空の配列の場合はそのままリターン
				return aryResult;
			}
			if (newLength >= targetArray.Length)
			{
				// Copies only as many elements as the source has, and the tail keeps zeros. For
				// example, {1,2,3} resized to 5 gives {1,2,3,0,0}.
				Array.Copy(targetArray, aryResult, targetArray.Length);
			}
			else
			{
				// This branch truncates: {1,2,3,4,5} resized to 3 keeps {1,2,3}.
				Array.Copy(targetArray, aryResult, newLength);
			}
			return aryResult;
		}

		/// <summary>
		/// <paramref name="targetArray" /> の配列長を <paramref name="newLength" /> に変更する
		/// </summary>
		/// <param name="targetArray">配列長を変更したい string 配列。</param>
		/// <param name="newLength">新しい配列長。</param>
		/// <returns>配列長を変更した string 配列</returns>
		public static string[] ConvertArrayLength(string[] targetArray, int newLength)
		{
			string[] aryResult = new string[newLength];

			if (targetArray == null)
			{
				// 空の配列の場合はそのままリターン
				return aryResult;
			}
			if (newLength >= targetArray.Length)
			{
				// Same rule as the int version, but unfilled slots stay null.
				Array.Copy(targetArray, aryResult, targetArray.Length);
			}
			else
			{
				Array.Copy(targetArray, aryResult, newLength);
			}
			return aryResult;
		}

		/// <summary>
		/// <paramref name="targetArray" /> の配列長を <paramref name="newLength" /> に変更する
		/// </summary>
		/// <param name="targetArray">配列長を変更したい object 配列。</param>
		/// <param name="newLength">新しい配列長。</param>
		/// <returns>配列長を変更した object 配列</returns>
		public static object[] ConvertArrayLength(object[] targetArray, int newLength)
		{
			object[] aryResult = new object[newLength];

			if (targetArray == null)
			{
				// 空の配列の場合はそのままリターン
				return aryResult;
			}
			if (newLength >= targetArray.Length)
			{
				// Element references are copied, not the objects they point to.
				Array.Copy(targetArray, aryResult, targetArray.Length);
			}
			else
			{
				Array.Copy(targetArray, aryResult, newLength);
			}
			return aryResult;
		}
	}
}
