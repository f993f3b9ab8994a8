/*
 * Finds, counts, activates and closes forms through their owner or MDI parent. Lookups compare the
 * Name property by exact, case-sensitive string equality and, in GetMdiChild, compare the Tag by
 * reference. The lookup methods return null or zero when nothing matches.
 */
using System.Windows.Forms;

namespace Alleza.Tool
{
	/// <summary>
	/// AstFormManager の概要の説明
	/// </summary>
	public class AstFormManager
	{

		/// --------------------------------------------------------------------
		/// <summary>
		///     指定したフォームをアクティブにする。
		/// </summary>
		/// <param name="target">アクティブにするフォーム</param>
		/// <remarks>
		/// 最小化されている場合は、元に戻されます。
		/// </remarks>
		/// --------------------------------------------------------------------
		public static void ActivateAndSetState(Form target)
		{
			// The form is activated first and only then restored, so a minimized form ends up both
			// focused and at its normal size.
			target.Activate();
			if ( target.WindowState == FormWindowState.Minimized )
				target.WindowState = FormWindowState.Normal;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///     指定した所有者フォームが所有するフォームのうち
		///		フォーム名と一致するフォームを返す
		/// </summary>
		/// <param name="owner">所有者フォーム</param>
		/// <param name="formName">フォーム名</param>
		/// --------------------------------------------------------------------
		public static Form GetOwnedForm(Form owner, string formName)
		{
			Form objForm = null;

			// Returns the first owned form with a matching Name; later forms with the same name
			// are ignored.
			foreach (Form frm in owner.OwnedForms)
			{
				if (frm.Name == formName)
				{
					objForm = frm;
					break;
				}
			}

			return objForm;
		}
		/// --------------------------------------------------------------------
		/// <summary>
		///     指定したMDIの子ウィンドウをすべてClose
		/// </summary>
		/// <param name="mdiParent">MDI親</param>
		/// --------------------------------------------------------------------
		public static void CloseAllMdiChildren(Form mdiParent)
		{
			// 指定したMDIの子ウィンドウ数を取得
			int intChildWindowCount = mdiParent.MdiChildren.Length;

			// 子ウィンドウが開いていれば、閉じる
			if ( intChildWindowCount > 0 )
			{
				// Each pass closes whatever child is first at that moment, because a closed child
				// drops out of MdiChildren and the others shift down; the number of passes is
				// fixed by the length read before the loop.
				for ( int intCntr = 0; intCntr < intChildWindowCount; intCntr++)
				{
					mdiParent.MdiChildren[0].Close();
				}
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///     指定したMDIの子ウィンドウの名前の一致数を取得する
		/// </summary>
		/// <param name="mdiParent">MDI親</param>
		/// <param name="mdiChildName">MDI子窓の名前</param>
		/// <returns>子ウィンドウの名前の一致数</returns>
		/// --------------------------------------------------------------------
		public static int GetMdiChildrenCount(Form mdiParent, string mdiChildName)
		{
			int intCount = 0;

			// 指定したMDIの子ウィンドウ数を取得
			int intChildWindowCount = mdiParent.MdiChildren.Length;

			// 子ウィンドウが開いていれば、カウントアップする
			if ( intChildWindowCount > 0 )
			{
				for ( int intCntr = 0; intCntr < intChildWindowCount; intCntr++)
				{
					// Several children may share one Name; for example, three open copies of the
					// same form give a count of 3.
					if (mdiParent.MdiChildren[intCntr].Name == mdiChildName )
					{
						// 子ウィンドウの名前が同じであればカウントアップ
						intCount++;
					}
				}
			}
			return intCount;
		}

		/// --------------------------------------------------------------------
		/// <summary>
		///     指定したMDIの子ウィンドウの名前の一致し、
		///     同一のTagのObjectを持つ子ウィンドウのFormインスタンスを返す
		/// </summary>
		/// <param name="mdiParent">MDI親</param>
		/// <param name="mdiChildName">MDI子窓の名前</param>
		/// <param name="tag">MDI子窓のTagにセットされているObject</param>
		/// <returns>子ウィンドウのForm</returns>
		/// <remarks>
		/// 該当する子ウィンドウがない場合は、null を返す
		/// </remarks>
		/// --------------------------------------------------------------------
		public static Form GetMdiChild(Form mdiParent, string mdiChildName, object tag)
		{
			// 指定したMDIの子ウィンドウ数を取得
			int intChildWindowCount = mdiParent.MdiChildren.Length;

			// 子ウィンドウが開いていれば、処理する
			if ( intChildWindowCount > 0 )
			{
				// 指定した名前の子ウィンドウ中でtagが同一のForm
				for ( int intCntr = 0; intCntr < intChildWindowCount; intCntr++)
				{
					// The Tag test uses object ==, which is reference equality, so two separately
					// boxed values that are equal, such as two boxed 5s, do not match.
					if (mdiParent.MdiChildren[intCntr].Name == mdiChildName )
					{
						// 子ウィンドウの名前が同じであれば、TagのObjectを比較する
						if ( mdiParent.MdiChildren[intCntr].Tag == tag )
						{
							// 子ウィンドウのTagにセットされているObjectが同一なら
							// Form を返す
							return mdiParent.MdiChildren[intCntr];
						}
					}
				}
			}
			// Null means no child has both the name and the same Tag object.
			return null;
		}
	}
}
