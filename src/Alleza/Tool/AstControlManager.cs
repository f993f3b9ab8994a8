/*
 * Selects the combo box item that best fits the typed text: the first item when the text is empty,
 * otherwise the first item whose text starts with the typed text.
 */
using System.Windows.Forms;

namespace Alleza.Tool
{
	/// <summary>
	/// AstControlManager の概要の説明
	/// </summary>
	public class AstControlManager
	{
		/// --------------------------------------------------------------------
		/// <summary>
		///     指定したコンボボックスの項目のうちテキストに
		///     一番近い項目を選択する
		/// </summary>
		/// <param name="comboBox">コンボボックス</param>
		/// --------------------------------------------------------------------
		public static void SetComboBoxMatchingItem(ComboBox comboBox)
		{
			// 項目検索
			int intFoundIndex;
			// FindString returns -1 when no item starts with the text, and setting SelectedIndex
			// to -1 clears the selection.
			if (comboBox.Text == "")
			{
				//テキストが空の場合は最上位(項目がなければ選択なし)
				intFoundIndex = comboBox.Items.Count > 0 ? 0 : -1;
			}
			else
			{
				// 頭文字に一致する項目を検索
				intFoundIndex = comboBox.FindString(comboBox.Text);
			}
			
			// 項目を選択
			comboBox.SelectedIndex	= intFoundIndex;
		}

	}
}
