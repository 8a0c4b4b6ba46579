/*
 * Shows a form text box node as an EditText with a progress spinner inside the base fragment
 * layout, and keeps the typed value in app.FormValues under the node's ID. newInstance stores the
 * node, row width, width percentage and toolbar flag before OnCreateView builds the views, styles
 * them through SetUpView and wires a text-change handler. When the node's tags hold both an
 * auto-complete parent ID and a postback URI, typing restarts a timer. Its tick fetches nodes from
 * that URI, stores them and refreshes this node's list.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Preferences;
using Android.Text.Style;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Java.Lang;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Timers;
using Core.Node.FormControls;
using JavaObject = Java.Lang.Object;

namespace Core
{
	public class CycleHireTextBoxFragment : CycleHireBaseFragment
	{
		/// <summary>
		/// Static, so every instance of this fragment shares one value. It records the last text
		/// any instance saw and decides whether a change restarts the timer.
		/// </summary>
		static string inputtedValue = string.Empty;

		public Node.FormControls.TextBox nodeTextBox;

		EditText editText;
		public ProgressBar progressBar;
		public LinearLayout layoutProgressBar;
		public LinearLayout layoutEditText;

		/// <summary>
		/// Set only when both auto-complete tags are present, and only then is timerAutoComplete
		/// created; every use of the timer is gated by this flag or a null check.
		/// </summary>
		bool isAutoComplete;
		int autoCompleteDelay;
		Timer timerAutoComplete;
		/// <summary>
		/// True from when a tick starts a fetch until a callback finishes it; ticks that arrive in
		/// between are dropped.
		/// </summary>
		bool isGettingResults;

		bool isInToolbar;


		#region Constructors
		public CycleHireTextBoxFragment()
		{
		}

		public static CycleHireTextBoxFragment newInstance(INode node, float parentRowWidth, int nodePercentageWidth, bool isInToolbar = false)
		{
			CycleHireTextBoxFragment frag = new CycleHireTextBoxFragment();
			frag.node = node;
			frag.rowWidth = parentRowWidth;
			frag.nodePercentageWidth = nodePercentageWidth;
			frag.isInToolbar = isInToolbar;
			return frag;
		}
		#endregion

		#region Override methods
		public override void OnSaveInstanceState(Bundle savedInstanceState)
		{
			base.OnSaveInstanceState(savedInstanceState);
		}

		public override void OnAttach(Context context)
		{
			base.OnAttach(context);
		}

		public override void OnActivityCreated(Bundle savedInstanceState)
		{
			base.OnActivityCreated(savedInstanceState);
		}


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container,
				Bundle savedInstanceState)
		{
			// Defined in CycleHireBaseFragment
			View view = InitialiseBaseLayout(inflater, container, savedInstanceState);

			// Any exception while building is swallowed, and the base view is still returned with
			// whatever was added before the failure.
			try
			{
				nodeTextBox = node as Node.FormControls.TextBox;

				layoutEditText = new LinearLayout(this.Context);
				editText = new EditText(this.Context);
				this.layoutEditText.AddView(editText);
				this.layoutInner.AddView(layoutEditText);

				layoutProgressBar = new LinearLayout(this.Context);
				progressBar = new ProgressBar(this.Context);
				this.layoutProgressBar.AddView(progressBar);
				this.layoutInner.AddView(layoutProgressBar);

				this.SetUpView();

				if (node.Tags != null && node.Tags.ContainsKey("Style.Cell.AutoCompleteParentID") && node.Tags.ContainsKey("Style.Cell.PostbackUri"))
				{
					isAutoComplete = true;

					if (node.Tags.ContainsKey("Style.Cell.AutoCompleteDelay"))
					{
						// A missing tag leaves the field at 0 and an unparsable tag sets 1; the
						// check below lifts 0 or negative values to 1. For example "3" gives 3000
						// ms, while "abc" or "-2" gives 1000 ms.
						if (!Int32.TryParse(node.Tags["Style.Cell.AutoCompleteDelay"], out autoCompleteDelay))
						{
							autoCompleteDelay = 1;
						}
					}

					if (autoCompleteDelay <= 0)
					{
						autoCompleteDelay = 1;
					}

					string strQuery = node.Tags["Style.Cell.PostbackUri"];


					// System.Timers.Timer raises Elapsed on a thread-pool thread, which is why the
					// progress bar is only touched through RunOnUiThread.
					timerAutoComplete = new System.Timers.Timer();
					timerAutoComplete.Interval = autoCompleteDelay * 1000; // in miliseconds
					timerAutoComplete.Elapsed += delegate {

						 // Disabling the timer makes each Start produce a single tick, because
						 // AutoReset is on by default.
						 timerAutoComplete.Enabled = false;

						if (!isGettingResults)
						{
							isGettingResults = true;
							Activity.RunOnUiThread(() => {progressBar.Visibility = ViewStates.Visible;});

							NodeFactory.FetchNodesWithPartUri(Activity, strQuery,
								async results =>
								{
									try
									{
										Activity.RunOnUiThread(() => { progressBar.Visibility = ViewStates.Invisible; });
										if (results != null && results.Count() > 0)
										{
											app.NodeStore.Add(results, useTransaction: true);


											List<string> childIDs = new List<string>();
											childIDs.Add(node.ID);

											// Every result was added to the store above, but the
											// first one is skipped here, and the refresh targets
											// only this node's ID.
											cycleHireActivity.RefreshSingleList(results.Skip(1), childIDs);
										}
										// Success, the catch below and the error callback all
										// reset the flag and stop the timer, so a later change can
										// start a new fetch.
										isGettingResults = false;
										timerAutoComplete.Stop();
									}
									catch
									{
										isGettingResults = false;
										timerAutoComplete.Stop();
									}
								},
								ex =>
								{
									Activity.RunOnUiThread(() => { progressBar.Visibility = ViewStates.Invisible; });
									isGettingResults = false;
									timerAutoComplete.Stop();
								});
						}
					};
				}

				editText.AfterTextChanged += (sender, e) => {
					// Validation and storing run only while the box has focus; changes made from
					// code while it is unfocused skip this block but still reach the auto-complete
					// part below.
					if (editText.HasFocus)
					{
						editText.SetSelection(editText.Text.Length);
						if (!string.IsNullOrEmpty(nodeTextBox.ValidationRegex))
						{
							// The match is case-insensitive. A match stores the text; a mismatch
							// stores an empty string and tints the box red. For example, with the
							// pattern ^\d+$ the text "12a" turns red and leaves "" in FormValues.
							Regex regex = new Regex(nodeTextBox.ValidationRegex, RegexOptions.IgnoreCase);
							if (regex.IsMatch(editText.Text))
							{
								app.FormValues[nodeTextBox.ID] = editText.Text;
								editText.Background.SetColorFilter(null);
							}
							else
							{
								editText.Background.SetColorFilter(Color.Red, PorterDuff.Mode.SrcAtop);
								app.FormValues[nodeTextBox.ID] = string.Empty;
							}

							// Empty text clears the tint whatever the match result; the stored
							// value is empty in either case.
							if (editText.Text.Length == 0)
							{
								editText.Background.SetColorFilter(null);
							}
						}
						else
						{
							app.FormValues[nodeTextBox.ID] = editText.Text;
						}
					}
				
					if (isAutoComplete)
					{
						editText.SetSingleLine(true);

						if (inputtedValue != editText.Text)
						{
							// Restarted, so the fetch waits for a pause after the last change.
							timerAutoComplete.Stop();
							timerAutoComplete.Start();
						}
					}

						inputtedValue = editText.Text;
					

				};
			}
			catch
			{
			}

			return view;
		}

		public override void OnDestroyView()
		{
			// The view that typing starts the timer from is gone, so its pending fetch goes too.
			timerAutoComplete?.Dispose();
			base.OnDestroyView();
		}

		public override void OnResume()
		{
			base.OnResume();
			PopulateEditTextOnResume();
		}

		#endregion

		#region Methods
		public void SetUpView()
		{
			// Converts dp to rounded pixels: at density 2.0 the row is 112 px high, the edit box
			// 440 px wide and the spinner 80 px square. This local rowWidth hides the base field
			// set by newInstance, so the edit box width does not depend on it.
			int rowHeight = (int)(56 * Activity.Resources.DisplayMetrics.Density + 0.5f);
			int rowWidth = (int)(220 * Activity.Resources.DisplayMetrics.Density + 0.5f);
			int progressBarSize = (int)(40 * Activity.Resources.DisplayMetrics.Density + 0.5f);

			RelativeLayout.LayoutParams progressLayout = new RelativeLayout.LayoutParams(rowHeight, rowHeight);
			progressLayout.AddRule(LayoutRules.CenterVertical);
			progressLayout.AddRule(LayoutRules.AlignParentRight);
			this.layoutProgressBar.SetGravity(GravityFlags.CenterVertical);
			this.layoutProgressBar.LayoutParameters = progressLayout;
			this.layoutProgressBar.SetPadding(0, 0, 0, 0);

			LinearLayout.LayoutParams progressParams = new LinearLayout.LayoutParams(progressBarSize, progressBarSize);
			this.progressBar.LayoutParameters = progressParams;
			this.progressBar.SetPadding(0, 0, (int)(10 * Activity.Resources.DisplayMetrics.Density + 0.5f), 0);
			this.progressBar.Visibility = ViewStates.Invisible;

			RelativeLayout.LayoutParams layout = new RelativeLayout.LayoutParams(rowWidth, rowHeight);
			layout.AddRule(LayoutRules.CenterVertical);
			this.layoutEditText.SetGravity(GravityFlags.CenterVertical);
			this.layoutEditText.LayoutParameters = layout;

			editText.SetTextSize(Android.Util.ComplexUnitType.Sp, 15);
			editText.Hint = node.Name;

			// Override default styles with attributes supplied in time table.
			if (node.HasTags())
			{
				if (node.Tags.ContainsKey("Style.Cell.CenterVertically"))
				{
					this.layoutInner.SetVerticalGravity(GravityFlags.CenterVertical);
				}

				if (node.Tags.ContainsKey("Style.Cell.ForegroundColour"))
				{
					Color foreColor = Utilities.GetColorFromHexString(node.Tags["Style.Cell.ForegroundColour"]);
					editText.SetTextColor(foreColor);
				}

				if (node.Tags.ContainsKey("Style.Cell.FontSize"))
				{
					editText.SetTextSize(Android.Util.ComplexUnitType.Sp, BrowserViewHelper.SetFontSizeInSp(node.Tags["Style.Cell.FontSize"]));
				}

				if (node.Tags.ContainsKey("Style.Cell.FontName"))
				{
					// The font file name is the tag value plus ".ttf"; if no typeface comes back,
					// the default font stays.
					Typeface face = CycleHireActivity.TypeFaceCache.GetTypeFace(Activity, node.Tags["Style.Cell.FontName"] + ".ttf");
					if (face != null)
					{
						editText.SetTypeface(face, Android.Graphics.TypefaceStyle.Normal);
					}
				}

			}

			if (this.nodeTextBox.ReadOnly)
				editText.Enabled = false;
			else
				editText.Enabled = true;

			if (nodeTextBox.Lines > 1)
			{
				editText.SetLines(nodeTextBox.Lines);
				editText.SetSingleLine(false);
			}

			// An unrecognised type leaves the input type unchanged, and only a null type falls
			// back to plain text. Uppercase converts the text that is present now, before
			// PopulateEditText loads a value.
			if (nodeTextBox.StringType != null)
			{
				switch (nodeTextBox.StringType)
				{
					case "Text":
						editText.InputType = Android.Text.InputTypes.ClassText;
						break;

					case "Numeric":
						editText.InputType = Android.Text.InputTypes.ClassNumber;
						break;

					case "Email":
						editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions | Android.Text.InputTypes.TextVariationEmailAddress;
						break;

					case "Uppercase":
						editText.Text = editText.Text.ToUpper();
						editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagCapCharacters;
						break;

					default:
						break;
				}
			}
			else
			{
				editText.InputType = Android.Text.InputTypes.ClassText;
			}

			// Runs after the type switch, so a password box always gets the password input type
			// whatever StringType was.
			if (nodeTextBox.Password)
			{
				editText.TransformationMethod = PasswordTransformationMethod.Instance;
				editText.InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextFlagNoSuggestions | Android.Text.InputTypes.TextVariationPassword;
			}
			else
			{
				editText.TransformationMethod = null;
			}

			int pos = editText.Text.Length;

			editText.SetSelection(pos, pos);


			// Runs before OnCreateView attaches the AfterTextChanged handler, so loading the
			// initial value neither validates it nor starts the timer.
			this.PopulateEditText();
			if (isInToolbar)
			{
				RelativeLayout.LayoutParams layoutParams = new RelativeLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, rowHeight);
				layoutParams.SetMargins(0, 0, 0, 0); //Left, Top, Right, Bottom
				this.layoutInner.LayoutParameters = layoutParams;
				this.layoutInner.SetPadding(0, 0, 0, 0);
				this.layoutInner.SetVerticalGravity(GravityFlags.CenterVertical);

				// Toolbar colours apply only when the activity has a background colour string,
				// which Color.ParseColor reads, for example "#RRGGBB".
				if (cycleHireActivity.toolbarBackgroundColour != null) {
					this.layoutInner.SetBackgroundColor(Color.ParseColor(cycleHireActivity.toolbarBackgroundColour));
					editText.SetHintTextColor(Color.LightGray);
					editText.SetTextColor(Color.White);
					editText.Background.SetColorFilter(Color.White, PorterDuff.Mode.SrcIn);
				}
			}
		}

		public void PopulateEditText()
		{
			// Order of precedence: a non-blank stored form value, then the node's non-empty Value,
			// then the current text. Any non-blank result is written back; for example, stored "
			// " with Value "abc" shows and stores "abc".
			string storedValue = (app.FormValues.ContainsKey(nodeTextBox.ID)) ? app.FormValues[nodeTextBox.ID] : string.Empty;

			if (!string.IsNullOrWhiteSpace(storedValue))
			{
				editText.Text = storedValue;
			}
			else if(!string.IsNullOrEmpty(nodeTextBox.Value))
			{
				editText.Text = nodeTextBox.Value;
			}

			if (!string.IsNullOrWhiteSpace(editText.Text))
			{
				app.FormValues[nodeTextBox.ID] = editText.Text;
			}
		}

		public void PopulateEditTextOnResume()
		{
			// Unlike PopulateEditText, there is no fallback to the node's Value, and the text is
			// written back only when the key already exists, so this never creates a new entry.
			string storedValue = (app.FormValues.ContainsKey(nodeTextBox.ID)) ? app.FormValues[nodeTextBox.ID] : string.Empty;

			if (!string.IsNullOrWhiteSpace(storedValue))
			{
				editText.Text = storedValue;
			}

			if (app.FormValues.ContainsKey(nodeTextBox.ID) && !string.IsNullOrWhiteSpace(editText.Text))
			{
				app.FormValues[nodeTextBox.ID] = editText.Text;
			}
		}

		#endregion
	}
}
