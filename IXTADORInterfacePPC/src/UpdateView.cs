/*
 * Settings screen for automatic update checks, with a button to check right away. The constructor
 * builds a checkbox and an "every N days" row whose changes go straight into Global.User.Config,
 * and the user is saved when leaving through Back. The Resize handler lays the controls out using
 * the Graphics created in the constructor. Checking now runs the Updater; if a newer version is
 * found, the screen offers a download and then an install, which saves settings, stops plugins,
 * launches the cab and exits the app.
 */
using System;

using System.Drawing;
using System.Windows.Forms;

using IXTADOR.Core;
using IXTADOR.Net;
using IXTADOR.Basics;
using System.IO;
using System.Text;

namespace IXTADOR.Interface.PPC
{
	public class UpdateView : TypicalScreen
	{
		
		private ArrangementControl buttons;
		private ScrollableControl contents = new ScrollableControl();
		/// <summary>
		/// _x and _y are the margins. _W is added to the checkbox width and is also the combo
		/// width; on VGA it grows by 35.
		/// </summary>
		private int _x = 3, _y = 3, _W = 25;
		
		public UpdateView()
		{
			contents.AutoScroll = true;
			
			Graphics graph = CreateGraphics();
			// The row height is 1.5 times the height of "Z" in the settings font, plus 3; a height
			// of 14 gives 24.
			int exH = (int)(graph.MeasureString("Z", VisualStyle.SettingsFont).Height * 1.5 + 3);
			
			if(Device.isVGA) _W += 35;
			
			CheckBox checkupdates = new CheckBox();
			Label ldays = new Label(), levery = new Label();
			ComboBox days = new ComboBox();
			
			contents.Controls.Add(checkupdates);
			contents.Controls.Add(levery);
			contents.Controls.Add(days);
			contents.Controls.Add(ldays);
			
			checkupdates.Text = "Проверять наличие обновлений";
			checkupdates.Font = VisualStyle.SettingsFont;
			checkupdates.Checked = Global.User.Config.checkForUpdates;
			
			levery.Text = "  каждые ";
			levery.Font = VisualStyle.SettingsFont;
			// The period controls are enabled only while the checkbox is checked.
			levery.Enabled = checkupdates.Checked;
			
			days.Items.Add(1);
			days.Items.Add(7);
			days.Items.Add(14);
			days.Items.Add(30);
			days.Items.Add(60);
			// The stored period is selected when it is one of the listed values: 1, 7, 14, 30 or
			// 60.
			days.SelectedItem = Global.User.Config.updatePeriod;
			days.Enabled = checkupdates.Checked;
			days.SelectedValueChanged +=
				new EventHandler(
				delegate(object sender, EventArgs e)
				{
					// Every selection is stored in the config at once.
					Global.User.Config.updatePeriod = (int)days.SelectedItem;
				}
			);
			
			ldays.Text = "дней.";
			ldays.Font = VisualStyle.SettingsFont;
			ldays.Enabled = checkupdates.Checked;
			
			
			
			checkupdates.CheckStateChanged += new EventHandler(
				delegate(object o, EventArgs e)
				{
					// Toggling the checkbox enables or disables the three period controls and
					// stores the flag. Turning it on also stores the currently selected period.
					days.Enabled = ldays.Enabled =
						levery.Enabled = checkupdates.Checked;
					
					Global.User.Config.checkForUpdates = checkupdates.Checked;
					if(checkupdates.Checked)
						Global.User.Config.updatePeriod = (int)days.SelectedItem;
				}
				);
			
			contents.Resize +=
				new EventHandler((sender, e)=>{
					// The checkbox takes the first row. The second row holds the "every" label,
					// the combo and the "days" label, left to right, 3 px apart.
					checkupdates.Bounds = new Rectangle(_x, _y, (int)graph.MeasureString(checkupdates.Text, checkupdates.Font).Width + _W, exH);
					levery.Bounds = new Rectangle(_x, checkupdates.Bottom + _y, (int)graph.MeasureString(levery.Text, levery.Font).Width + 3, exH);
					days.Bounds = new Rectangle(levery.Right + 3, levery.Location.Y, _W, days.Height + exH);
					ldays.Bounds = new Rectangle(days.Right + 3, days.Location.Y, (int)graph.MeasureString(ldays.Text, ldays.Font).Width + 3, exH);
				});
		}
		
		public override string HeaderText
		{
			get{return "Обновление QIWI";}

			set{}
		}
		protected override ArrangementControl Buttons
		{
			get
			{
				if(buttons == null){
					buttons = new ArrangementControl();
					AlphaImageControl pchk = new AlphaImageControl("check_actv.png", "check_psv.png", "Проверить сейчас");
					pchk.Click += new EventHandler(OnCheckUpdate);
					buttons.Controls.Add(pchk);
				}
				return buttons;
			}
		}
		
		void OnCheckUpdate(object sender, EventArgs e)
		{
			Updater updater = new Updater();
			updater.CheckToUpdate(
				new ProgressDelegate(ScreenManager.ShowModalWaitScreen),
				delegate(object o, UpdateResultEventArgs args)
				{
					// The checker's message is always shown first. The flow goes on only when
					// there was no exception and no cancel.
					ScreenManager.ShowMessageBox(args.Message);
					if(args.Exception == null && !args.IsCancel)
					{
						// Only a newer version records lastUpdate and leads to the download
						// prompt.
						if(args.VersionInfo.version > Global.Version)
						{
							Global.User.Config.lastUpdate = DateTime.Now;
							
							StringBuilder s = new StringBuilder();
							s.Append("Обнаружена новая версия ");
							s.Append(args.VersionInfo.version.ToString());
							
							// The release date and the comment are added only when they are
							// present.
							if(args.VersionInfo.releaseDate != DateTime.MinValue)
								s.Append("\nот " + args.VersionInfo.releaseDate.ToShortDateString());
							
							if(args.VersionInfo.comment != string.Empty)
								s.Append("\n" + args.VersionInfo.comment);
							
							s.Append("\nЗагрузить новую версию?");
							DialogResult dlg = ScreenManager.ShowMessageBox(s.ToString(), "Обновление", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
							if(dlg == DialogResult.Yes)
							{
								updater.DownloadDistrib(
									new ProgressDelegate(ScreenManager.ShowModalWaitScreen), 
									delegate(object obj, NetworkResultEventArgs netArgs)
									{
										ScreenManager.ShowMessageBox(netArgs.Message);
										if(netArgs.Exception == null && !netArgs.IsCancel)
										{
											dlg = ScreenManager.ShowMessageBox("Приложение успешно загружено в " + Global.AppPath + ". Установить сейчас?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
											if(dlg == DialogResult.Yes)
											{
												// Settings are saved and plugins are stopped before
												// the installer starts. An error from Execute is
												// ignored, and the app exits either way.
												Global.SaveSettings();
												Global.Plugins.StopPlugins();
												try
												{
													// The installer path is the app folder plus the file
													// name taken from CAB_URL.
													Device.Execute(Path.Combine(Global.AppPath, Path.GetFileName(Updater.CAB_URL.ToString())));
												}
												catch{}
												Application.Exit();
											}
										}
									}
								);
							}
						}
						else ScreenManager.ShowMessageBox("Новая версия не обнаружена", "");
					}
				}
			);
		}
		
		protected override void OnBack(object sender, EventArgs e)
		{
			// The handlers above only set fields on Global.User.Config; the user is saved here
			// before the base navigation runs.
			Storage.Save(Global.User);
			base.OnBack (sender, e);
		}
		
		protected override Control Contents
		{
			get{return contents;}
		}
		
		public override ContentsResizeMode ResizeMode
		{
			get
			{
				// None is returned because the Resize handler does the layout.
				return ContentsResizeMode.None;
			}
			set
			{
			}
		}
	}
}
