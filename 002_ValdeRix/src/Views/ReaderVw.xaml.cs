/*
 * Code-behind for a WPF reader window bound to a ReaderVm. It passes a user-chosen UTF-8 text file
 * and font to the view model, and when the text slider moves while playback is stopped it queues
 * an idle-priority selection of the matching words in txtTexto. A validation-error handler added
 * on Loaded and removed on Unloaded forwards binding errors to the view model's UI error list.
 * Expanding the expander pauses playback, and collapsing resumes it only if that expansion paused
 * it.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Automation;
using System.Windows.Controls;
using ValdeRix.ViewModels;
using System.Data;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using System.Windows.Data;
using System.IO;
using Microsoft.Win32;
using ColorFont;
using System.IO.Compression;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace ValdeRix.Views
{
	/// <summary>
	/// Interaction logic for ReaderVw.xaml
	/// </summary>
	public partial class ReaderVw : Window
	{
		bool init = false;
		/// <summary>
		/// Hourglass created here and on file load; txtTexto_LayoutUpdated or Window_Closed calls
		/// Show(false) and drops it, so each instance is hidden once.
		/// </summary>
		WpfHourGlass hg = null;
		/// <summary>
		/// Kept so Unloaded removes the same delegate instance that Loaded added.
		/// </summary>
		private RoutedEventHandler _objErrorEventRoutedEventHandler;

		#region Constructors

		public ReaderVw()
		{
			InitializeComponent();

			this.Unloaded += ControlBase_Unloaded;
			this.Loaded += ControlBase_Loaded;

			hg = new WpfHourGlass();
		}

		#endregion //Constructors

		#region Event Handlers

		void btnLoadText_Click(object sender, RoutedEventArgs e)
		{
			OpenFileDialog dl = new OpenFileDialog();
			dl.Title = App.AppTitle + " - Informe o arquivo a ser importado.";
			dl.CheckFileExists = true;
			dl.Filter = "Arquivos de texto UTF-8 (*.txt)|*.txt";
			dl.FilterIndex = 1;
			if (dl.ShowDialog() == true)
			{
				// A fresh hourglass lets the next layout pass of txtTexto, after the new text
				// arrives, hide it.
				hg = new WpfHourGlass();
				((ReaderVm)this.DataContext).FileName = "";
				((ReaderVm)this.DataContext).FileName = dl.FileName;
			}
		}

		void btnFont_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				ColorFontDialog d = new ColorFontDialog();
				d.Owner = this;
				// The dialog opens on the current font, and a null result leaves that font
				// unchanged.
				d.Font = ReaderVm.Instance.Font;
				if (d.ShowDialog() == true)
				{
					FontInfo f = d.Font;
					if (f != null)
						ReaderVm.Instance.Font = f;
				} // same as if (dlg.ShowDialog() == DialogResult.OK)
			}
			// End Try
			catch (System.Exception ex)
			{
				Util.ShowEventHandlerError(ex, MethodBase.GetCurrentMethod());
			}
		} // End btnFont_Click

		#region UI Validation Error

		private void ExceptionValidationErrorHandler(object sender, RoutedEventArgs e)
		{
			ValidationErrorEventArgs errorArgs = (ValidationErrorEventArgs)(object)e;
			ViewModelBase vm = this.DataContext as ViewModelBase;
			BindingExpression bindingExpr = (BindingExpression)(errorArgs.Error.BindingInError);

			// Errors from bindings with no data item are ignored.
			if (bindingExpr.DataItem == null) return;

			// Originator and friendly property name together key the entry, so Removed finds the
			// one Added stored.
			string originator = bindingExpr.DataItem.ToString();
			string propertyName = bindingExpr.ParentBinding.Path.Path;
			propertyName = vm.GetPropertyFriendlyName(propertyName);

			StringBuilder msg = new StringBuilder(1024);

			// Only exception-based rules build a message; each matching error on the element adds
			// one line.
			if (errorArgs.Error.RuleInError is ExceptionValidationRule)
			{
				if (vm != null)
				{
					var errorList =
						Validation.GetErrors((DependencyObject)(errorArgs.OriginalSource));
					foreach (ValidationError validationError in errorList)
					{
						if (validationError.RuleInError is ExceptionValidationRule)
						{
							msg.AppendFormat("{0} tem erro ", propertyName);

							// The inner exception's message is used when there is one, otherwise
							// the error content.
							if (validationError.Exception == null || validationError.Exception.InnerException == null)
								msg.AppendLine(validationError.ErrorContent.ToString());
							else
								msg.AppendLine(validationError.Exception.InnerException.Message);
						}
					}

					// Added stores one entry holding every message, Removed deletes it by key, and
					// any other action is reported as an error.
					if (errorArgs.Action == ValidationErrorEventAction.Added)
						vm.AddUIValidationError(new UIValidationError(originator, propertyName, msg.ToString()));
					else if (errorArgs.Action == ValidationErrorEventAction.Removed)
						vm.RemoveUIValidationError(originator, propertyName);
					else
						Util.ThrowProcError(new StackFrame(0, true).GetFileLineNumber(), new ArgumentOutOfRangeException("Action", errorArgs.Action,
							"Action value was not programmed."), System.Reflection.MethodBase.GetCurrentMethod());
				} // End If vm <> null
			}
			else if (errorArgs.Action == ValidationErrorEventAction.Added)
				vm.RemoveUIValidationError(originator, propertyName);
		} // End ExceptionValidationErrorHandler

		#endregion //UI Validation Error

		void ControlBase_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				_objErrorEventRoutedEventHandler = new RoutedEventHandler(ExceptionValidationErrorHandler);
				// Passing true also delivers errors that inner elements already marked handled.
				this.AddHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler, true);
			}
			// End Try
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		} // End ControlBase_Loaded

		void ControlBase_Unloaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// A message test still playing on the main model is cancelled when the window
				// unloads.
				if (App.MainModel.MessageListsExhibitor.PlayingMessageInTest)
					App.MainModel.MessageListsExhibitor.CancelTest();

				this.RemoveHandler(Validation.ErrorEvent, _objErrorEventRoutedEventHandler);
				_objErrorEventRoutedEventHandler = null;
			}
			// End Try
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		} // End ControlBase_Unloaded


		/// <summary>
		/// True only while playback is stopped because the expander was opened, so collapsing
		/// restarts only what expanding paused.
		/// </summary>
		private bool tempstopped;

		private void Expander_Expanded(object sender, RoutedEventArgs e)
		{
			try
			{
				Expander.Height = 200;
				var r = this.DataContext as ReaderVm;
				if (r.Playing)
				{
					r.StartStop(StartStopAction.stop);
					tempstopped = true;
				}
			}
			// End Try
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		private void Expander_Collapsed(object sender, RoutedEventArgs e)
		{
			try
			{
				Expander.Height = 30;

				var r = this.DataContext as ReaderVm;

				if (tempstopped)
				{
					tempstopped = false;
					r.StartStop(StartStopAction.start);
				}
			}
			// End Try
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		private void sldTotalText_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
			try
			{
				// ValueChanged can fire while the XAML is still loading, before txtTexto exists.
				if (txtTexto == null) return;

				ReaderVm r;

				try { r = this.DataContext as ReaderVm; }
				catch { return; }

				// Selection tracks the slider only when playback is stopped.
				if (r == null || r.Playing) return;

				try
				{
					// Queued at ApplicationIdle so it runs after pending work; exceptions inside
					// are swallowed, so a bad index just leaves the selection as it was.
					this.Dispatcher.BeginInvoke(new Action<object>(o =>
					{
						try
						{
							var itemps = "";
							int idx = (int)e.NewValue;
							int si = 0, ei = 0;
							int nt = (int)r.WordsPerChunk;

							if (r.LoadedText.Trim().Length == 0)
								return;

							if (e.NewValue > e.OldValue)     // indo para a direita
							{
								// When not dragging, the slider value marks the chunk's last word,
								// so idx backs up to its first: value 10 with ChunkWrdCount 3
								// gives 8.
								if (!r.DraggingTextSlider)
									idx = idx - r.ChunkWrdCount + 1;

								si = r.Chunks[idx].Index;

								int j;
								// Takes up to WordsPerChunk words and stops at the list end; idx
								// ends one past the last word taken.
								for (j = 0; j < nt && idx <= r.Chunks.Count - 1; idx++, j++)
									itemps = itemps + " " + r.Chunks[idx].Value;

								int offset;

								if (r.DraggingTextSlider)
								{
									itemps = itemps.Trim();

									// The end is one before the next word's start or, past the
									// list end, the last character of the final word: Index 40
									// with "casa" gives 43.
									if (idx < r.Chunks.Count)
										ei = r.Chunks[idx].Index - 1;
									else
										ei = r.Chunks[idx - 1].Index + r.Chunks[idx - 1].Value.Length - 1;

									offset = ei - si;

									r.CurrentChunk = itemps;
								}
								else
									offset = r.CurrentChunk.Length;

								if (!r.DraggingTextSlider)
									txtTexto.Select(r.Chunks[(int)(e.NewValue) - r.ChunkWrdCount + 1].Index, offset);
								else
									txtTexto.Select(r.Chunks[(int)(e.NewValue)].Index, offset);

								txtTexto.Focus();
							}
							else // indo para a esquerda
							{
								int v1;

								// Not dragging, the span starts at the slider's word and spans
								// ChunkWrdCount words; dragging, it ends just before the word at
								// idx and spans WordsPerChunk words.
								if (!r.DraggingTextSlider)
								{
									si = r.Chunks[idx].Index;
									v1 = r.ChunkWrdCount;
									idx += v1;
								}
								else
								{
									v1 = nt;
									ei = r.Chunks[idx].Index - 1;
								}

								int j;
								for (j = 0; j < v1 && idx >= 0; j++)
								{
									// Near the start of the text, words are taken from index 0,
									// stopping once j passes idx.
									if (idx >= nt - 1)
										itemps = itemps + " " + r.Chunks[idx - v1 + j];
									else
									{
										if (j > idx) break;
										itemps = itemps + " " + r.Chunks[j];
									}
								}

								itemps = itemps.Trim();

								if (r.DraggingTextSlider)
									r.CurrentChunk = itemps;

								if (!r.DraggingTextSlider)
								{
									ei = r.Chunks[(int)(e.NewValue) + v1].Index - 1;
									txtTexto.Select(si, ei - si);
								}
								else
								{
									// For example idx 12 and nt 4 select from Chunks[8].Index up
									// to Chunks[12].Index minus one.
									si = r.Chunks[idx - nt].Index;
									txtTexto.Select(si, ei - si);
								}

								txtTexto.Focus();
							}
						}
						// End Try
						catch { }
					}), DispatcherPriority.ApplicationIdle, new object[1]);
				} // End Try
				// End Try
				catch { }
			}
			// End Try
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		private void txtTexto_LostFocus(object sender, RoutedEventArgs e)
		{
			// Marking LostFocus handled stops it from routing further up the tree.
			e.Handled = true;
		}

		private void MainSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
		{
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			try
			{
				// An unregistered app shows an embedded text resource instead of a user file.
				if (!App.Registration.RegisteredApp)
				{
					((ReaderVm)this.DataContext).LoadedText = Util.LoadTextResource("ValdeRix.Resources.TextoNoReader.txt");
				}
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			} // End Try
		}

		#endregion //Event Handlers

		private void Window_Closed(object sender, EventArgs e)
		{
			try
			{
				if (hg != null)
				{ 
					hg.Show(false);
					hg = null;
				}

				try
				{
					var r = this.DataContext as ReaderVm;
				}
				catch { return; }
			}
			catch (Exception exc)
			{
				Util.ShowEventHandlerError(exc, MethodBase.GetCurrentMethod());
			}
		}

		private void txtTexto_LayoutUpdated(object sender, EventArgs e)
		{
			// The first layout pass after the hourglass is created hides and releases it.
			if (hg != null)
			{
				hg.Show(false);
				hg = null;
			}
		}

		/// <summary>
		/// Marks a drag so ValueChanged takes its dragging branches; this window only sets the flag
		/// to true, and errors are swallowed.
		/// </summary>
		private void sldTotalText_PreviewMouseDown(object sender, MouseButtonEventArgs e)
		{
			try
			{
				((ReaderVm)this.DataContext).DraggingTextSlider = true;
			}
			catch { }
		}
	}
}
