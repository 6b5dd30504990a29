/*
 * Finds successive occurrences of the query in a given TextBox and reports each match through the
 * TextFound event, which exposes its start and length via Index and Length. The Find Next button,
 * Enter and F3 all run the same search, which resumes at LastIndex. When no further match exists,
 * the user is alerted and the search wraps to the top. Closing the window only hides it, so one
 * instance can be shown again with its position kept.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GOV.LANTERIX.MELMELIN.PELSALIO.Library;

namespace GOV.LANTERIX.MELMELIN.PELSALIO.BioCTS_AN_MRT {
	public partial class Search {
		public delegate void TextFoundEventHandler(object sender, EventArgs e);

		public Search(TextBox boxToSearch) {
			InitializeComponent();

			this.BoxToSearch = boxToSearch;

			this.PreviewKeyDown += this.HandleEsc;
			this.PreviewKeyDown += this.HandleSearchNext;
			this.PreviewKeyDown += this.HandleEnter;
		}

		public event TextFoundEventHandler TextFound;

		public TextBox BoxToSearch { get; set; }

		public int Index { get; set; }
		public int LastIndex { get; set; }

		public int Length { get; set; }

		/// <summary>
		/// Static, so it is shared by every Search instance; Loaded sets it and Unloaded clears it.
		/// </summary>
		public static bool IsOpen { get; set; }

		public void OverrideQuery() {
			Show();

			TxtQuery.Focus();
			TxtQuery.SelectAll();
		}

		public void Reset() {
			Index = 0;
			LastIndex = Index;
		}

		public void SearchForText() {
			string stringToFind = TxtQuery.Text;
			StringComparison compareType = StringComparison.CurrentCultureIgnoreCase;
			if (ChkMatchCase.IsChecked == true) {
				compareType = StringComparison.CurrentCulture;
			}

			// Example: in "abcabc" with query "bc" and LastIndex 0, the result is 1 and LastIndex
			// becomes 3. The next search finds 4 and moves LastIndex to 6. The one after returns
			// -1 and resets to 0.
			int result = BoxToSearch.Text.IndexOf(stringToFind, LastIndex, compareType);
			if (result == -1) {
				UI.AlertUser("Search", string.Format("Cannot find \"{0}\". Starting search from the top.", stringToFind));
				this.Reset();
			} else {
				Index = result;
				Length = stringToFind.Length;
				LastIndex = Index + Length;
				TextFound(this, EventArgs.Empty);
			}
		}

		public void ShowIfPossible() {
			if (IsOpen) {
				
			} else {
				Show();

				TxtQuery.Focus();
			}
		}

		protected override void OnClosing(CancelEventArgs e) {
			// Cancelling turns Close from Escape or Cancel into Hide, keeping the instance
			// reusable.
			e.Cancel = true;

			Hide();
		}

		private void BtnCancel_Click(object sender, RoutedEventArgs e) {
			Close();
		}

		private void BtnFindNext_Click(object sender, RoutedEventArgs e) {
			this.SearchForText();
		}

		private void HandleEnter(object sender, KeyEventArgs e) {
			if (e.Key == Key.Enter) {
				this.SearchForText();
			}
		}

		private void HandleEsc(object sender, KeyEventArgs e) {
			if (e.Key == Key.Escape) {
				e.Handled = true;

				Close();
			}
		}

		private void HandleSearchNext(object sender, KeyEventArgs e) {
			if (e.Key == Key.F3) {
				this.SearchForText();
			}
		}

		private void TxtQuery_TextChanged(object sender, TextChangedEventArgs e) {
			// Find Next stays disabled while the query is empty.
			this.BtnFindNext.IsEnabled = (this.TxtQuery.Text != string.Empty);
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			Search.IsOpen = true;
		}

		private void Window_Unloaded(object sender, RoutedEventArgs e) {
			Search.IsOpen = false;
		}
	}
}
