/*
 * Runs a presentation timer. Chime times sit in Tchime, Tpresent and Tdiscuss and come from a .bj
 * preset through PresetHappyo, from a .tkr file through CanLoadData, or from the settings panel
 * through BtnSettingOK_Click; each path ends in SetTimer, which derives Ttogo, TimeFmt and the
 * chime summary. BtnStart_Click starts a 50 ms DispatcherTimer whose TimeKeeper_Tick advances
 * Telapsed once per wall-clock second and moves StartBell through its stages, ringing the enabled
 * chime at each. Panels are swapped by adding and removing children of WLayout, and many handlers
 * return early while DTimer runs.
 */
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;
using WfSys = System.Drawing;

namespace DalvoLio {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {
		/// <summary>
		/// Named system mutex held by the first running instance; the constructor closes any later
		/// instance that cannot acquire it, and Shutdown_Application releases it.
		/// </summary>
		private static Mutex AppMutex;
		/// <summary>
		/// Tstart is the wall-clock time, as a TimeSpan of DateTime.Now ticks, at the latest start
		/// or resume, and Tcount is how many seconds after Tstart the next display update is due.
		/// Telapsed is the value that update will show, one second ahead of the label during a run;
		/// Ttogo is Tpresent plus Tdiscuss.
		/// </summary>
		private TimeSpan Tstart, Tcount, Tnow, Ttogo, Tpresent, Tdiscuss, Tchime , Telapsed;
		private readonly TimeSpan OneSec = new TimeSpan( 0, 0, 1);
		/// <summary>
		/// Polls every 50 ms; TimeKeeper_Tick decides from the clock whether a second has passed,
		/// so the display does not depend on ticks arriving on time.
		/// </summary>
		private readonly DispatcherTimer DTimer;

		/// <summary>
		/// One PresetHappyo reused for every preset: File is repointed before each Load or Save,
		/// and in preset-edit mode BtnSettingOK_Click compares against and saves the Bell values
		/// last loaded into it.
		/// </summary>
		private readonly PresetHappyo KizonHappyoKai = new PresetHappyo();
		/// <summary>
		/// Folder named TimeKeeper under the user's application-data folder; holds both the preset
		/// .bj files and the saved .tkr timers.
		/// </summary>
		private readonly string DataPath;
		/// <summary>
		/// Lang is "JP" or "EN". KeyArray collects bracketed key names such as "[LeftCtrl][D]"
		/// between key-down and key-up so KeysReleased can recognise chords; CurrentKey is the last
		/// key pressed and blocks auto-repeat of that key. TimeFmt is the TimeSpan format chosen by
		/// SetTimer.
		/// </summary>
		private string Lang, KeyArray = string.Empty, CurrentKey = string.Empty, TimeFmt;
		/// <summary>
		/// Suffix of saved timers; UpdateListView also passes it as a regular expression matched
		/// against each file's extension.
		/// </summary>
		private readonly string ExtPtn = ".tkr"; //This extntion is the target for ListView.
		/// <summary>
		/// "Preset", "Test" or "Manual": SetLanguage uses it to pick the ready text and whether to
		/// reset the session names, and SaveTimerToFile stores it as TmrType.
		/// </summary>
		private string HappyoType = "Preset";
		/// <summary>
		/// Modes for SetTimer: FirstRun shows the short how-to text when no timer is set, Changed
		/// also blinks the chime line for three seconds, NoChange does neither.
		/// </summary>
		private readonly int FirstRun = 0;
		private readonly int Changed = 1;
		private readonly int NoChange = 2;
		/// <summary>
		/// StartBell is the next stage TimeKeeper_Tick waits for: 1 the first chime, 2 the end of
		/// the presentation, 3 the end of the discussion, 0 finished. CurrentBell indexes Chime for
		/// PlaySound.
		/// </summary>
		private int StartBell, CurrentBell;
		/// <summary>
		/// RingBell turns all chimes on or off; RingBell1 to RingBell3 gate the first, second and
		/// third chime, and SetTimer clears the first or second for stages that have no time of
		/// their own.
		/// </summary>
		private bool RingBell = true, RingBell1 = true, RingBell2 = true, RingBell3 = true;
		/// <summary>
		/// CntExTime keeps the timer running past the end with a "+" prefix; CntDown shows time
		/// remaining instead of time elapsed.
		/// </summary>
		private bool CntExTime = false, CntDown = false;
		/// <summary>
		/// Set while PopUpMessage shows its form, so a second call returns at once instead of
		/// stacking forms.
		/// </summary>
		private bool IsPopUp = false;
		/// <summary>
		/// True while the window has the fixed 1020×605 bordered size set by ShrinkWindowSize_Click
		/// rather than being maximized without a border.
		/// </summary>
		private bool ZoomFlag = false;
		/// <summary>
		/// Set once the user changes label font sizes with keys or the wheel; SetFontSizeByZoomFlag
		/// then keeps the user's sizes until ShrinkWindowSize_Click clears it.
		/// </summary>
		private bool Fntsize_Adjusted = false;

		/// <summary>
		/// Players for the first chime, the end of the presentation and the end of the discussion,
		/// indexed by CurrentBell.
		/// </summary>
		private readonly SoundPlayer[] Chime = new SoundPlayer[3];
		/// <summary>
		/// Holds every UI string for the current language; SetLanguage refills it, while Lbl[0] and
		/// Lbl[1] double as the editable session names shown during the two stages.
		/// </summary>
		private readonly MyCustomClass Str = new MyCustomClass();
		/// <summary>
		/// Title shown before the chime summary, keyed by "JP" and "EN"; SetTimer catches the
		/// lookup failure that occurs before any key has been added.
		/// </summary>
		private readonly Dictionary<string, string> HappyoTitle = new Dictionary<string, string>();
		/// <summary>
		/// Default session names per language; a caption that differs from these marks the timer as
		/// Manual.
		/// </summary>
		private readonly Dictionary<string, string> PR_SessionLabel = new Dictionary<string, string>();
		private readonly Dictionary<string, string> QA_SessionLabel = new Dictionary<string, string>();

		/// <summary>
		/// Modeless name dialog for save and rename; while it is visible, the list-panel handlers
		/// only bring it to the front.
		/// </summary>
		private WinForms.Form InputForm;

		//Preparation of preset happyo files
		private readonly string[] PresetFileName = { "博士論文 (Doctoral thesis)", "修士論文 (Master thesis)", "学士論文 (Bachelor thesis)", "特定課題研究 (Ind. Research Project)", "大学院中間 (Graduate Interim)" };
		
		/// <summary>
		/// One row per PresetFileName entry, in the same order: first chime, end of presentation
		/// (second chime) and discussion length, in minutes. CheckPresetFiles writes a row only
		/// when the matching .bj file is missing, so edited presets keep their values.
		/// </summary>
		private readonly double[,] TimeSet={	{55, 60, 30}, 			//博士論文発表会；Hakasei-Ronbun
												{10, 12.0, 5.0},		//修士論文発表会；Shuusei-Ronbun
												{7.0, 9.0, 5.0},		//学士論文発表会；Gakusei-Ronbun
												{4.0, 6.0, 6.0},		//特定課題発表会；Tk-Kadai
												{0, 5.0, 10}			//大学院中間発表会；Graduate-Interim
											};
		//↪おおよその目安として，原則的にはこれらの数値を参照するが，最終的には発表会の担当教員よる指示に従って下さい．
		//↪時間の単位は「分」です．

		//Class constructor ----------------------
		public MainWindow() {
			// 多重起動のチェック
			AppMutex = new Mutex(false, "DalvoLio");
			// WaitOne with a zero timeout returns false at once when another process holds the
			// mutex; this window then shows a notice and closes before InitializeComponent, so
			// none of its controls are built.
			if( !AppMutex.WaitOne(0, false)) {
				PopUpMessage(2000, "The app is currently running.");
				AppMutex.Close();
				AppMutex = null;
				Close();
				return;
			}

			InitializeComponent();

			// The wheel over either big label resizes its font; key handling is split so
			// single-letter commands act on key-down and Ctrl chords on key-up.
			TimeLabel.MouseWheel += ChangeFontSizeByWheel;
			SessLabel.MouseWheel += ChangeFontSizeByWheel;
			TimerWindow.ContextMenu.KeyDown += ContextMenu_KeyDown;
			KeyDown += KeysPressed;
			KeyUp += KeysReleased;

			//DTimer
			DTimer = new DispatcherTimer(DispatcherPriority.Normal) {
				Interval = TimeSpan.FromMilliseconds(50)
			};
			// DispatcherTimer ticks on the UI thread, so the handler can update controls directly.
			DTimer.Tick += TimeKeeper_Tick;

			//Various Initialiazations;
			Tchime = TimeSpan.Zero;
			// Zero times make the first SetTimer take its not-ready branch, with Ttogo zero.
			Tpresent = TimeSpan.Zero;
			Tdiscuss = TimeSpan.Zero;
			PR_SessionLabel.Add("JP", "発表");
			PR_SessionLabel.Add("EN", "Presentation");
			QA_SessionLabel.Add("JP", "質疑応答");
			QA_SessionLabel.Add("EN", "Discussion");

			//Initialize Sound-players
			try {
				// LoadAsync reads each resource in the background; a failure only warns and leaves
				// the later entries null, and PlaySound drops the resulting exception.
				Chime[0] = new SoundPlayer( DalvoLio.Properties.Resources.firstbell);
				Chime[0].LoadAsync();	//第1ベル予告時間のお知らせ
				Chime[1] = new SoundPlayer( DalvoLio.Properties.Resources.secondbell);
				Chime[1].LoadAsync();	//第2ベル発表時間の終了
				Chime[2] = new SoundPlayer( DalvoLio.Properties.Resources.thirdbell);
				Chime[2].LoadAsync();   //第3ベル質疑応答時間の終了
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Sound-loading error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}

			//DataPath
			DataPath = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData), "TimeKeeper");
			if( !Directory.Exists( DataPath))   Directory.CreateDirectory( DataPath);

			//Detect Language;
			Lang = (Regex.IsMatch(Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName, "(?:ja)")) ? "JP" : "EN";
			// Order matters: CheckPresetFiles needs DataPath, SetLanguage fills Str, and SetTimer
			// reads Str.InitMsg and Str.Ready.
			CheckPresetFiles();
			SetLanguage();

			//Remove panels;
			WLayout.Children.Remove(SettingWindow);
			// Only TimerWindow stays in the layout; other handlers switch panels by adding and
			// removing these same children.
			WLayout.Children.Remove(SaveLoadEditWindow);

			SetTimer(FirstRun);
		}
		//----------------------------------------
		// 旧バージョンデファルトファイル削除
		private void CheckPresetFiles() {
			// 廃止プリセットを削除する
			try {
				// Removes any .bj file in DataPath whose name is not one of PresetFileName or
				// whose first line lacks Properties.Resources.Version, then writes a fresh file
				// from TimeSet for each preset name without one. An exception anywhere, such as an
				// empty file whose ReadLine returns null, shows one warning and skips the
				// remaining steps.
				string[] PresetFiles = Directory.GetFiles(DataPath, "*" + KizonHappyoKai.Extn);
				if (PresetFiles.Length != 0) {
                    // 廃止プリセットを削除する
                    foreach (string fi in PresetFiles) {
						if (!Array.Exists(PresetFileName, element => element == Path.GetFileNameWithoutExtension(fi)))
                            File.Delete(fi);
						else {
							string linex;
							using (StreamReader sr = new StreamReader(fi, Encoding.Unicode)) {
								linex = sr.ReadLine();
							}
							if (!linex.Contains(DalvoLio.Properties.Resources.Version))	File.Delete(fi);
						}
					}
				}
				// Example: for index 1 a missing file gets Bell1 10, Bell2 12 and Bell3 5. The
				// shared KizonHappyoKai is left pointing at the last preset path checked.
				for(int i = 0; i < PresetFileName.Length; i++) {
					KizonHappyoKai.File = Path.Combine(DataPath, PresetFileName[i] + KizonHappyoKai.Extn);
					if (!File.Exists(KizonHappyoKai.File)) {
						KizonHappyoKai.Bell1 = TimeSet[i, 0];
						KizonHappyoKai.Bell2 = TimeSet[i, 1];
						KizonHappyoKai.Bell3 = TimeSet[i, 2];
						KizonHappyoKai.Save();
					}
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Check Preset error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		/// <summary>
		/// Refills Str for Lang and pushes it into menu headers and settings labels. Only the Test
		/// and Preset cases reset Lbl[0] and Lbl[1] to the default session names, so a Manual timer
		/// keeps names typed by the user. Callers run it after changing Lang, HappyoType or
		/// ZoomFlag and then call SetTimer, which reads Str.Ready and the menu texts.
		/// </summary>
		private void SetLanguage() {
			// Resets the session font; SetFontforSessionLabel switches to the embedded font when a
			// label holds Lao characters.
			SessLabel.FontFamily = new System.Windows.Media.FontFamily("Arial");
			if (Lang == "JP") {
				Str.PTime = "             発表時間:"; Str.Minute = " 分"; Str.Second = " 秒";
				Str.DTime = "        質疑応答時間:";
				Str.Bell[0] = " 第１鈴"; Str.Bell[1] = "  第２鈴"; Str.Bell[2] = " 第３鈴";
				Str.LblString = "    セッション名 (編集可能):";
				Str.BOnOff = "ベルのオン/オフ:";
				Str.ExTime = "超過時間を測る.";
				Str.EnaBel = "ベルを鳴らす.";
				Str.CntDown = "カウント・ダウン方式.";
				switch (HappyoType) {
					case "Manual":  Str.Ready = "（待機中）"; break;
					case "Test":    Str.Ready = "（動作確認）";
									Str.Lbl[0] = PR_SessionLabel[Lang];
									Str.Lbl[1] = QA_SessionLabel[Lang];
									break;
					case "Preset": Str.Ready = "（待機中）";
									Str.Lbl[0] = PR_SessionLabel[Lang];
									Str.Lbl[1] = QA_SessionLabel[Lang];
									break;
				}
				Str.Lbl[2] = "終了"; Str.Lbl[3] = "超過時間";
				Str.Menu[0] = "言語の切り替え";
				Str.Menu[1] = "既存発表会の選択";
				Str.Menu[2] = "博士論文\tCtrl+D";
				Str.Menu[3] = "修士論文\tCtrl+M";
				Str.Menu[4] = "学士論文\tCtrl+B";
				Str.Menu[5] = "特定課題研究\tCtrl+R";
				Str.Menu[6] = "大学院中間\tCtrl+I";
				// Names the action the item will take next, so the text flips with ZoomFlag.
				Str.Menu[7] = (ZoomFlag == true) ? "画面サイズを最大化" : "画面サイズをZOOM用に縮小化";

				Str.Menu[8] = "現在のタイマーの手動保存";
				Str.Menu[9] = "保存済みタイマーの読込み";
				Str.Menu[10] = "９秒タイマーによる動作確認";
				Str.Menu[11] = "サウンド再生デバイスの変更";
				Str.Menu[12] = "既存発表会の時間編集";
				// Built after Menu[1] because it quotes that menu text.
				Str.InitMsg = "操作手順：" + Environment.NewLine + "1. 画面上を右クリック  →  「" + Str.Menu[1] + "」  →  目的の発表会をクリック，" + Environment.NewLine + "2. 準備が整ったら Start ボタンをクリックして開始します．" + Environment.NewLine + "（手動でタイマー設定を行う場合は Timer-setting ボタンをクリックしてください）";
			}
			else {
				Str.PTime = "Presentation time-length:"; Str.Minute = " min"; Str.Second = " sec";
				Str.DTime = "Discussion time-length:";
				Str.Bell[0] = "1st chime"; Str.Bell[1] = "2nd chime"; Str.Bell[2] = "3rd chime";
				Str.LblString = "  Session name (editable):";
				Str.BOnOff = "Chime on/off:";
				Str.ExTime = "Keep timing after run out.";
				Str.EnaBel = "Enable chimes. ";
				Str.CntDown = "Countdown mode.";
				switch (HappyoType) {
					case "Manual":  Str.Ready = "(Ready)"; break;
					case "Test":    Str.Ready = "(For test)";
									Str.Lbl[0] = PR_SessionLabel[Lang];
									Str.Lbl[1] = QA_SessionLabel[Lang];
									break;
					case "Preset":  Str.Ready = "(Ready)";
									Str.Lbl[0] = PR_SessionLabel[Lang];
									Str.Lbl[1] = QA_SessionLabel[Lang];
									break;
				}
				Str.Lbl[2] = "Time's up"; Str.Lbl[3] = "Excess time";
				Str.Menu[0] = "Switch language";
				Str.Menu[1] = "Select preset presentation";
				Str.Menu[2] = "Doctoral thesis\t\t\tCtrl+D";
				Str.Menu[3] = "Master thesis\t\t\tCtrl+M";
				Str.Menu[4] = "Bachelor thesis\t\t\tCtrl+B";
				Str.Menu[5] = "Independent Research Project\tCtrl+R";
				Str.Menu[6] = "Graduate Interim\t\t\tCtrl+I";
				Str.Menu[7] = (ZoomFlag == true) ? "Maximize window-size" : "Shrink window-size for ZOOM";

				Str.Menu[8] = "Save the current timer";
				Str.Menu[9] = "Load previously stored timer";
				Str.Menu[10] = "Run a 9-second-timer for test";
				Str.Menu[11] = "Select audio output device";
				Str.Menu[12] = "Edit preset presentation";
				Str.InitMsg = "<How to use>" + Environment.NewLine + " 1) Right click the screen  -->  " + Str.Menu[1] + "  -->  select a timer," + Environment.NewLine + " 2) Click [Start] when ready." + Environment.NewLine + "   (to set a timer manually, please click [Timer-setting])";
			}

			miLang.Header = Str.Menu[0];
			miDefaults.Header = Str.Menu[1];
			miDEng.Header = Str.Menu[2];
			miMEng.Header = Str.Menu[3];
			miBEng.Header = Str.Menu[4];
			miIRProj.Header = Str.Menu[5];
			miMidTerm.Header = Str.Menu[6];
			miShrinkWinSize.Header = Str.Menu[7];

			miSave.Header = Str.Menu[8];
			miLoad.Header = Str.Menu[9];
			miTest.Header = Str.Menu[10];
			miAudioDevice.Header = Str.Menu[11];
			miEditPreset.Header = Str.Menu[12];

			PRtimeTitle.Content = Str.PTime;
			PRtimeUnit.Content = Str.Minute.Trim();
			QAtimeTitle.Content = Str.DTime;
			QAtimeUnit.Content = Str.Minute.Trim();
			PrCaptionTitle.Content = Str.LblString;
			QACaptionTitle.Content = Str.LblString;
			BelltimeUnit.Content = Str.Minute.Trim();
			LblBEL1.Content = Str.Bell[0];
			LblBEL2.Content = Str.Bell[1];
			LblBEL3.Content = Str.Bell[2];
			LblBOnOff.Content = Str.BOnOff;
			CkbExT.Content = Str.ExTime;
			CkbEch.Content = Str.EnaBel;
			CkbCnt.Content = Str.CntDown;
		}
		/// <summary>
		/// Plays Chime[CurrentBell] on a BackgroundWorker and keeps that worker busy for two
		/// seconds. The completion handler runs on the UI thread: after the final chime of a run
		/// that stops at the end it restores the Start caption and re-enables the buttons,
		/// otherwise it moves CurrentBell on, stopping at 2.
		/// </summary>
		private void PlaySound() {
			//二重プレイが「時々」発生するので、直列化した
			BackgroundWorker bgWorker = new BackgroundWorker();
			bgWorker.DoWork += (s, e) => {
				try { 
					// Play returns at once and sounds on its own thread; the sleep holds the
					// worker so completion comes after the chime has had time to sound. A null or
					// unloaded player throws here and the exception is dropped, so the run
					// continues silently.
					Chime[CurrentBell].Play(); 
					Thread.Sleep(2000);
				} catch (Exception) { }
			};
			bgWorker.RunWorkerCompleted += (s, e) => {
				// StartBell 0 means TimeKeeper_Tick has already handled the end of the run.
				if (!CntExTime && StartBell == 0) {
					btnStart.Content = FormattingName("$S$tart");
					btnSet.IsEnabled = true;
					btnQuit.IsEnabled = true;
					btnReset.IsEnabled = true;
				}
				else if ( CurrentBell < 2 ) CurrentBell++;
			};
			if ( !bgWorker.IsBusy ) bgWorker.RunWorkerAsync();
		}
		/// <summary>
		/// Sets the two big labels' sizes from the window mode unless the user has sized them by
		/// hand. In the maximized mode the time digits scale with Width: at 1920 pixels, mm:ss gets
		/// floor(1920 / 4.0) = 480 and hh:mm:ss floor(1920 / 4.5) = 426. The session label drops to
		/// 20 while Ttogo is zero so the multi-line instructions fit.
		/// </summary>
		private void SetFontSizeByZoomFlag( bool ZmFlg )  {
			if ( Fntsize_Adjusted ) return;	// ボタンフォント調整後はフォントサイズを変更しない
			switch ( ZmFlg ) {
				case true:
                    TimeLabel.FontSize = (TimeFmt == "hh\\:mm\\:ss") ? 245 : 350;
					SessLabel.FontSize = (Ttogo == TimeSpan.Zero) ? 20 : 138;
					lblBellTime.FontSize = 15;
					break;
				default:
                    TimeLabel.FontSize = (TimeFmt == "hh\\:mm\\:ss") ? Math.Floor(Width / 4.5) : Math.Floor(Width / 4.0);
					SessLabel.FontSize = (Ttogo == TimeSpan.Zero) ? 20 : 180;
					lblBellTime.FontSize = 18;
					break;
			}
		}
		/// <summary>
		/// Enlarges the hovered button's caption to fit its grid column, e.g. a 240-pixel column
		/// gives floor(240 / 4.8) = 50; btnSet divides by 7.2, giving a smaller size for the same
		/// width. Button_MouseLeave puts every button back to 18.
		/// </summary>
		private void Button_MouseEnter(object sender, MouseEventArgs e) {
			Button btn = sender as Button;
			if ( btn == null )	return;
			switch (btn.Name) {
				case "btnStart":
					btn.FontSize = Math.Floor( TimerWindow.ColumnDefinitions[1].ActualWidth / 4.8);
					break;
				case "btnReset":
					btn.FontSize = Math.Floor(TimerWindow.ColumnDefinitions[2].ActualWidth / 4.8);
					break;
				case "btnSet":
					btn.FontSize = Math.Floor(TimerWindow.ColumnDefinitions[3].ActualWidth / 7.2);
					break;
				case "btnQuit":
					btn.FontSize = Math.Floor(TimerWindow.ColumnDefinitions[4].ActualWidth / 4.8);
					break;
			}
		}
		private void Button_MouseLeave(object sender, MouseEventArgs e) {
			Button btn = sender as Button;
			if ( btn != null ) btn.FontSize = 18;
		}
		/// <summary>
		/// Stops any run and rebuilds the idle display from Tchime, Tpresent and Tdiscuss: the
		/// Start caption, TimeFmt, the zeroed or full time, the session text, the stage counters
		/// and the chime summary in lblBellTime. Flag picks the idle text when no timer is set and
		/// whether the summary blinks.
		/// </summary>
		private void SetTimer(int Flag) {
			//Set text for session label
			if (DTimer.IsEnabled)   DTimer.Stop();

			// Tag holds the session text saved on pause; clearing it makes the next start show the
			// presentation label.
			btnStart.Tag = null;
			btnStart.Content = FormattingName("$S$tart");
			Ttogo = Tpresent.Add(Tdiscuss);
            // The TimeSpan format mm only covers 0 to 59 minutes, so totals of an hour or more
            // need hh; e.g. the doctoral preset, 60 + 30 = 90 minutes, shows as hh:mm:ss. hh in
            // turn stops at 23, matching the under-1440-minute limit checked on input.
            if (Ttogo.TotalMinutes < 60) {
				TimeFmt = "mm\\:ss";
			} else {
				TimeFmt = "hh\\:mm\\:ss";
			}
			TimeLabel.FontFamily = new System.Windows.Media.FontFamily("Franklin Gothic Medium Cond");
			TimeLabel.Foreground = new SolidColorBrush(Colors.LimeGreen);
			TimeLabel.Content = (CntDown == false) ? TimeSpan.Zero.ToString(TimeFmt) : Ttogo.ToString(TimeFmt);
			SetFontSizeByZoomFlag( ZoomFlag );

			// No timer set: Telapsed zero is also what SaveSetting_Click tests to refuse saving.
			if (Ttogo == TimeSpan.Zero) {
				Telapsed = TimeSpan.Zero;

				SessLabel.Foreground = new SolidColorBrush(Colors.White);

				// FirstRun shows the short how-to; later empty states show the longer list of
				// three ways to set a timer.
				if (Flag == FirstRun)   SessLabel.Content = Str.InitMsg;
				else SessLabel.Content =
						( Lang == "JP" ) ? 
						"初めに，次のいずれかの方法でタイマーの選択または設定を行ってください．"	+ Environment.NewLine 
						+ "１）画面上を右クリック → 「" + Str.Menu[1]  + "」  →  目的の発表会を選択する．" + Environment.NewLine
						+ "２）画面上を右クリック → 「" + Str.Menu[9]  + "」をクリック  → 目的のタイマーを選択する．" + Environment.NewLine
						+ "３）Timer-setting ボタンをクリック → 手動でタイマーを設定する．" :
						"The timer is not ready, either of the following procedures should be selected."	+ Environment.NewLine 
						+ "1. Right click the screen --> " + Str.Menu[1] + "."	+ Environment.NewLine 
						+ "2. Right click the screen --> " + Str.Menu[9] + "."  + Environment.NewLine
						+ "3. Click [Timer-Setting] to set your timer manually.";
					lblBellTime.Content = string.Empty;

			} else {
				SessLabel.Foreground = new SolidColorBrush(Colors.LimeGreen);
				SessLabel.Content = Str.Ready;
				// The first displayed second is 1; CurrentBell starts at the first chime and
				// StartBell at the presentation-end stage, unless the branch below chooses stage
				// 1.
				Telapsed = OneSec;
				CurrentBell = 0;
				StartBell = 2;
				string Btemp;
				// The branches below build Btemp, the chime list. Example: the master preset (10,
				// 12, 5 minutes) takes the last branch, sets StartBell to 1 and gives "10, 12,
				// 17", the third value being MsgWithBell(Ttogo) with Ttogo = 12 + 5. The
				// graduate-interim preset (0, 5, 10) takes this first branch and lists "5, 15".
				if (Tchime == TimeSpan.Zero) {  //Presentation time is applied for Timer without chimes.
					RingBell1 = false;	//The first chime announcing the rest of presentation time.

					if (Tpresent != TimeSpan.Zero) {
						// ベルを鳴らす
						Btemp = (RingBell) ? MsgWithBell(Tpresent) : Str.Lbl[0] + " " + MsgWithoutBell(Tpresent);
						// ディスカッションもベルを鳴らす
						if (Tdiscuss != TimeSpan.Zero) Btemp += (RingBell) ? ", " + MsgWithBell(Ttogo) : ", " + Str.Lbl[1] + " " + MsgWithoutBell(Tdiscuss);
						// ディスカッションはベルを鳴らさない
						else if (RingBell) {
							// With no discussion, Tpresent equals Ttogo, so TimeKeeper_Tick
							// reaches stage 2 and stage 3 on consecutive ticks; only the third
							// chime stays on for that moment.
							RingBell2 = false;  //The disscussion starts soon after the presentation ends
							RingBell3 = true;
						}
					}

					else {  //Timer for discussion only;
						// With Tpresent zero, the first tick already meets Telapsed == Tpresent +
						// OneSec, so the run enters the discussion stage at once, without a chime.
						RingBell2 = false;	//The first chime announcing the rest of discussion time.
						Btemp = (RingBell) ? MsgWithBell(Ttogo) : Str.Lbl[1] + " " + MsgWithoutBell(Tdiscuss);
					}
				} else {
					// A first chime at the very end of the presentation would coincide with the
					// second one, so it is dropped.
					if (Tpresent == Tchime) {
						RingBell1 = false;	//Remove the first chime when the Tchime==Tpresent
						Btemp = (RingBell) ? MsgWithBell(Tpresent) : Str.Lbl[0] + " " + MsgWithoutBell(Tpresent);
						if (Tdiscuss == TimeSpan.Zero) RingBell2 = false; //Discussion time is not applied.
						else Btemp += (RingBell) ? ", " + MsgWithBell(Ttogo) : ", " + Str.Lbl[1] + " " + MsgWithoutBell(Tdiscuss);

					} else {

						// Stage 1 makes TimeKeeper_Tick wait for the first chime before the
						// presentation-end stage.
						StartBell = 1;  //"1" assigns the useage of RingBell1, the preliminary chime.
						if (RingBell) {
							Btemp = (RingBell1) ? MsgWithBell(Tchime) : "";
							// Each part is appended only when its chime is enabled, with a comma
							// once Btemp is not empty; with all chimes off Btemp stays empty and
							// the no-chime text is shown.
							Btemp += (RingBell2) ? ((String.IsNullOrEmpty(Btemp))) ? MsgWithBell(Tpresent) : ", " + MsgWithBell(Tpresent) : "";
						} else {
							Btemp = Str.Lbl[0] + " " + MsgWithoutBell(Tpresent);
						}
						if (Tdiscuss == TimeSpan.Zero) RingBell2 = false;	//Discussion time is not applied.
						else {
							if (RingBell) Btemp += (RingBell3) ? ((String.IsNullOrEmpty(Btemp))) ? MsgWithBell(Ttogo) : ", " + MsgWithBell(Ttogo) : "";
							else Btemp += ", " + Str.Lbl[1] + " " + MsgWithoutBell(Tdiscuss);
						}
					}
				}
                
                try {
					// HappyoTitle throws KeyNotFoundException until a title has been stored, hence
					// the catch. Example: the English title "Master thesis" gives "(Master thesis)
					// " before the chime list.
					lblBellTime.Content = (string.IsNullOrEmpty(HappyoTitle[Lang])) ? string.Empty : ((Lang == "JP") ? "＜" : "(")
															+ HappyoTitle[Lang]
															+ ((Lang == "JP") ? "＞ " : ") ");
				} catch (Exception) { 
					lblBellTime.Content = string.Empty; 
				}

				if (RingBell) {
					// The unit follows the same Ttogo thresholds as MsgWithBell: seconds up to 2
					// minutes, minutes up to 360, and none beyond, where the times are shown as
					// bracketed clock values.
					if (string.IsNullOrEmpty(Btemp)) lblBellTime.Content += (Lang == "JP") ? "ベル無し" : "no chime";
					else {
						if ( Ttogo.TotalMinutes <= 2 )
							lblBellTime.Content += ((Lang == "JP") ? "ベルの時間：" : "chimes @ ")	+ Btemp	+ Str.Second	+ "."; 
						else if ( Ttogo.TotalMinutes <= 360 )
							lblBellTime.Content += ((Lang == "JP") ? "ベルの時間：" : "chimes @ ")	+ Btemp	+ Str.Minute	+ ".";
						else
							lblBellTime.Content += ((Lang == "JP") ? "ベルの時間：" : "chimes @ ")	+ Btemp	+ ".";

					}
				}
				else lblBellTime.Content = lblBellTime.Content + Btemp + ((Lang == "JP") ? ". ベル無し." : ". No chimes.");

				// Only a changed timer blinks the new chime list.
				if (Flag == Changed)    MsgBlinker();
			}
		}
		/// <summary>
		/// Picks the session font from the text: the scan stops at the first character strictly
		/// between 0xE80 and 0xEFF (the Lao block) and loads the embedded font from the resources
		/// folder; otherwise each character leaves Arial set. An empty string leaves the font
		/// unchanged, and a null one throws and is ignored.
		/// </summary>
		private void SetFontforSessionLabel(string str) {
			//セッション名の出力中に，ベルが鳴るとSessionLabel.Contentが化ける
			try {
				char[] chars = str.ToCharArray();
				foreach (char c in chars) {
					if ( c > 0xE80 && c < 0xEFF ) {
						SessLabel.FontFamily = new FontFamily(new Uri("pack://application:,,,/resources/"), "./#Phetsarath OT");
						break;  //If Phetsarath-OT has used,the fonts of other languages than Lao can't be used, then break here.
					}
					else {
						SessLabel.FontFamily = new FontFamily("Arial");
					}
				}
			} catch (Exception) { }
		}
		/// <summary>
		/// Blinks lblBellTime for about three seconds while blocking its caller: the loop sleeps 50
		/// ms per turn, toggles visibility every 10 turns (about twice a second) and pumps messages
		/// with DoEvents so the window keeps painting. The worker only measures the three seconds;
		/// its completion leaves the label visible and clears the key-chord state, and the loop
		/// stops once the worker is no longer busy.
		/// </summary>
		private void MsgBlinker() {
			BackgroundWorker bgWorker = new BackgroundWorker();
			bgWorker.DoWork += (s, evt) => { Thread.Sleep(3000); };
			bgWorker.RunWorkerCompleted += (s, evt) => {
				lblBellTime.Visibility = Visibility.Visible;
				KeyArray = CurrentKey = string.Empty;
			};
			if (!bgWorker.IsBusy) bgWorker.RunWorkerAsync();

			for (int i = 0; ; i++) {
				if (i % 10 == 0) lblBellTime.Visibility = (lblBellTime.IsVisible) ? Visibility.Hidden : Visibility.Visible;
				Thread.Sleep(50);
				WinForms.Application.DoEvents();
				if (!bgWorker.IsBusy) break;
			}
		}
		/// <summary>
		/// Formats TS as a bare number in a unit chosen by the whole run length Ttogo, not by TS:
		/// Ttogo 9 s with TS 3 s gives "3", Ttogo 17 min with TS 10 min gives "10", and beyond 360
		/// minutes TS is shown in TimeFmt inside brackets. The #0.## pattern keeps up to two
		/// decimals, so 7.5 minutes prints as 7.5.
		/// </summary>
		private string MsgWithBell(TimeSpan TS) {
			string Btemp,fmt="#0.##";
			//Second
			if (Ttogo.TotalMinutes<=2) Btemp = TS.TotalSeconds.ToString(fmt);
			else if (Ttogo.TotalMinutes<=360)  Btemp = TS.TotalMinutes.ToString(fmt); //Minute
			//Time (hh:mm:ss)
			else Btemp="(" + TS.ToString(TimeFmt) + ")";
			return Btemp;
		}
		/// <summary>
		/// Same thresholds as MsgWithBell but appends the unit word from Str, since with chimes off
		/// each time stands alone in the summary.
		/// </summary>
		private string MsgWithoutBell(TimeSpan TS) {
			string Btemp, fmt="#0.##";
			//Second
			if (Ttogo.TotalMinutes<=2) Btemp= TS.TotalSeconds.ToString(fmt) + Str.Second;
			else if (Ttogo.TotalMinutes<=360) Btemp = TS.TotalMinutes.ToString(fmt) + Str.Minute;  //Minute
			else Btemp = "(" + TS.ToString(TimeFmt) + ")";
			return Btemp;
		}

		//Tick ----------------------------------
		private void TimeKeeper_Tick(object sender, EventArgs e) {
			// Each 50 ms tick first checks the one stage transition StartBell allows, then
			// refreshes the label once Tnow - Tstart reaches Tcount. A transition fires when
			// Telapsed equals the stage time plus one second, i.e. on the tick after that second
			// has been shown; with Tchime 3 s the first chime sounds right after 00:03 appears.
			Tnow = new TimeSpan(DateTime.Now.Ticks);

			//For bell
			if (Telapsed == Tchime + OneSec && StartBell == 1) {
				// Stage 2 follows whether or not the first chime is enabled.
				StartBell = 2;
				if (RingBell1) PlaySound();
			} else if (Telapsed == Tpresent + OneSec && StartBell == 2) {
				// End of the presentation: CurrentBell is set so Chime[1] plays even if the first
				// chime never rang, and the colours switch to yellow only when a discussion
				// follows.
				SetFontforSessionLabel(Str.Lbl[1]);
				StartBell = 3;
				CurrentBell = 1;	//The 2nd chime even when the 1st one has not rung.
				if (Tdiscuss > TimeSpan.Zero) {
					if (RingBell2) PlaySound();
					TimeLabel.Foreground = new SolidColorBrush(Colors.Yellow);
					SessLabel.Foreground = new SolidColorBrush(Colors.Yellow);
					SessLabel.Content = Str.Lbl[1];
				}
			} else if (Telapsed == Ttogo + OneSec && StartBell == 3) {
				// End of the run: everything turns red; without CntExTime the timer stops, and the
				// buttons come back here only if no third chime plays, otherwise PlaySound's
				// completion restores them.
				SetFontforSessionLabel(Str.Lbl[2]);
				StartBell = 0;
				CurrentBell = 2;	//The 3rd chime even when an earlier one has not rung.
				if (RingBell3) PlaySound();
				TimeLabel.Foreground = new SolidColorBrush(Colors.Red);
				SessLabel.Foreground = new SolidColorBrush(Colors.Red);
				if (!CntExTime) {
					DTimer.Stop();
					SessLabel.Content = Str.Lbl[2];
					// Telapsed returns to one second, but BtnStart_Click still refuses to start
					// again until a reset, because StartBell is now 0.
					Telapsed = OneSec;
					if (!RingBell3) {
						btnStart.Content = FormattingName("$S$tart");
                        btnSet.IsEnabled = true;
                        btnQuit.IsEnabled = true;
                        btnReset.IsEnabled = true;
					}
				}
				else {
					SessLabel.Content = Str.Lbl[3];
				}
			}
			// Example: with Ttogo 17:00 and Telapsed 0:01 countdown mode shows 16:59; with
			// CntExTime and Telapsed 17:05 both modes show "+00:05".
			if (Tnow - Tstart >= Tcount) {
				if ( CntDown )
					TimeLabel.Content = (Telapsed <= Ttogo) ? (Ttogo - Telapsed).ToString(TimeFmt) : "+" + (Telapsed - Ttogo).ToString(TimeFmt);
				else
					TimeLabel.Content = (Telapsed <= Ttogo) ? Telapsed.ToString(TimeFmt) : "+" + (Telapsed - Ttogo).ToString(TimeFmt);

				// Both advance by one second per update, so an update delayed by several seconds
				// is caught up one second per tick.
				Telapsed = Telapsed.Add(OneSec);
				Tcount = Tcount.Add(OneSec);
			}
		}
		/// <summary>
		/// Releases the mutex only in the instance that acquired it (AppMutex is null otherwise)
		/// and disposes the sound players.
		/// </summary>
		private void Shutdown_Application(object sender, CancelEventArgs e) {
			//解除確認
			if( AppMutex != null) {
				AppMutex.ReleaseMutex();
				AppMutex.Close();
				AppMutex = null;
			}
			for (int i = 0; i < 3; i++) {
				if (Chime[i] != null) {
					Chime[i].Dispose();
					Chime[i] = null;
				}
			}
		}
		/// <summary>
		/// Splits a preset name into the Japanese title (the leading word characters) and the
		/// English title (the text inside the first brackets). A name without brackets does not
		/// match and leaves HappyoTitle unchanged.
		/// </summary>
		private void GetTitleFromFileName(string fname) {
			try {
				// \w+ stops at the first space or bracket; group 2 runs from after "(" up to the
				// next ")".
				MatchCollection mt = Regex.Matches(fname, @"^(\w+)(?:\s*\()([^\)]+)(?:.*)$", RegexOptions.IgnoreCase);
				foreach (Match mch in mt) {
					System.Text.RegularExpressions.GroupCollection gc = mch.Groups;
					HappyoTitle["JP"] = gc[1].Value;
					HappyoTitle["EN"] = gc[2].Value;
				}
			} catch (Exception oe) {
				if (Lang == "JP") {
					MessageBox.Show(oe.Message, "発表会名の取得エラー", MessageBoxButton.OK, MessageBoxImage.Warning);
				} else {
					MessageBox.Show(oe.Message, "Error on getting title name", MessageBoxButton.OK, MessageBoxImage.Warning);
				}

			}
		}
		/// <summary>
		/// Loads preset inum, in PresetFileName order, unless a run is active or its file is
		/// missing; a failed Load or CheckTimeFormat returns without touching the current timer. On
		/// success it converts the minutes to TimeSpans, turns every chime on and both run options
		/// off, and calls SetLanguage before SetTimer because the Preset type resets the session
		/// names that SetTimer's text uses.
		/// </summary>
		private void LoadPresetTimer(int inum) {
			try {
				KizonHappyoKai.File = Path.Combine(DataPath, PresetFileName[inum] + KizonHappyoKai.Extn);
				if (!(DTimer.IsEnabled) && File.Exists(KizonHappyoKai.File))  {
					if( !KizonHappyoKai.Load() ) return;  //開けなかった場合
					if( !CheckTimeFormat( KizonHappyoKai.Bell1, KizonHappyoKai.Bell2, KizonHappyoKai.Bell3 ) ) return;

					Tchime = TimeSpan.FromMinutes(KizonHappyoKai.Bell1);
					Tpresent = TimeSpan.FromMinutes(KizonHappyoKai.Bell2);
					Tdiscuss = TimeSpan.FromMinutes(KizonHappyoKai.Bell3);
					RingBell = RingBell1 = RingBell2 = RingBell3 = true;
					CntExTime = CntDown = false;
					GetTitleFromFileName(PresetFileName[inum]);
					HappyoType = "Preset";
					SetLanguage();
					SetTimer(Changed);
				}
			} catch (Exception oe) {
				if (Lang == "JP") {
					MessageBox.Show(oe.Message, "プリセット・タイマーの読み込みエラー", MessageBoxButton.OK, MessageBoxImage.Warning);
				} else {
					MessageBox.Show(oe.Message, "Error on loading preset timer", MessageBoxButton.OK, MessageBoxImage.Warning);
				}

			}
		}
		//Menu-Click functions
		private void Doctor_Click(object sender, RoutedEventArgs e) {
			// Each menu handler loads the preset whose index matches PresetFileName; KeysReleased
			// also calls them for Ctrl+D, M, B, R and I.
			LoadPresetTimer(0);
		}
		private void Master_Click(object sender, RoutedEventArgs e) {
			LoadPresetTimer(1);
		}
		private void Bachelor_Click(object sender, RoutedEventArgs e) {
			LoadPresetTimer(2);
		}
		private void IRProj_Click(object sender, RoutedEventArgs e) {
			LoadPresetTimer(3);
		}
		private void MidTerm_Click(object sender, RoutedEventArgs e) {
			LoadPresetTimer(4);
		}
		
		/// <summary>
		/// Sets a 9-second run (first chime 3 s, presentation 6 s, discussion 3 s) for checking the
		/// sound output; unlike a preset it leaves CntExTime and CntDown as they are. SetTimer
		/// lists the chimes in seconds because Ttogo is under 2 minutes: "3, 6, 9".
		/// </summary>
		private void TestMode_Click(object sender, RoutedEventArgs e) {
			if (DTimer.IsEnabled) return;
			Tchime = new TimeSpan(0, 0, 3);
			Tpresent = new TimeSpan(0, 0, 6);
			Tdiscuss = new TimeSpan(0, 0, 3);
			HappyoTitle["JP"] = "動作確認用";
			HappyoTitle["EN"] = "For test";
			HappyoType = "Test";
			RingBell = RingBell1 = RingBell2 = RingBell3 = true;
			SetLanguage();
			SetTimer(Changed);
		}
		/// <summary>
		/// Toggles between a bordered 1020×605 window and a borderless maximized one, clears
		/// Fntsize_Adjusted so the font sizes follow the new mode, and reruns SetLanguage so the
		/// menu item names the opposite action.
		/// </summary>
		private void ShrinkWindowSize_Click(object sender, RoutedEventArgs e) {
			// デフォルトサイズに戻す
			if ( !ZoomFlag ) {
				WindowState = WindowState.Normal;
				WindowStyle = WindowStyle.SingleBorderWindow;
				Width = 1020;
				Height = 605;
				ZoomFlag = true;
			} else {
				WindowStyle = WindowStyle.None;
				WindowState = WindowState.Maximized;
				ZoomFlag = false;
			}
			Fntsize_Adjusted = false;
			SetFontSizeByZoomFlag( ZoomFlag );
			SetLanguage();
		}
		//Timer-setting functions
		private void EditPresetTimer_Click(object sender, RoutedEventArgs e) {
			// Opens the list panel on the .bj presets in edit mode, tagged "Henshuu", with the
			// list's context menu hidden. TimerWindow is removed only if present because
			// BtnSettingCancel_Click also calls this after taking the settings panel out.
			if (DTimer.IsEnabled) return;
			try {
				SLW_ContextMenu.Visibility = Visibility.Hidden;
				SLFileList.Header = (Lang == "JP") ? "既存発表会一覧" : "Preset presentations";
				SLFileDate.Header = (Lang == "JP") ? "更新日時" : "Date modified";
				UpdateListView(KizonHappyoKai.Extn);
				LblSLWindow.Content = (Lang == "JP") ? "既存発表会一覧より編集対象を選択した上で Edit ボタンをクリックしてください．" : "Click [Edit] after selecting your target from the list above.";
				btnSLOK.Content = FormattingName("$E$dit");
				btnSLOK.Tag = "Henshuu";
				if (TimerWindow.IsVisible) WLayout.Children.Remove(TimerWindow);
				WLayout.Children.Add(SaveLoadEditWindow);
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Edit Preset error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		/// <summary>
		/// Opens the list panel for saving, tagged "Hozon", only when a timer is set; the context
		/// menu hidden by edit mode is shown again but kept closed.
		/// </summary>
		private void SaveSetting_Click(object sender, RoutedEventArgs e) {
			if (DTimer.IsEnabled) return;
			try {
				if (SLW_ContextMenu.Visibility == Visibility.Hidden) {
					SLW_ContextMenu.Visibility = Visibility.Visible;
					SLW_ContextMenu.IsOpen = false;
				}
				SLFileList.Header = (Lang == "JP") ? "手動保存されたタイマー一覧" : "Previously stored Timers";
				SLFileDate.Header = (Lang == "JP") ? "保存日時" : "Date stored";
				if (Ttogo == TimeSpan.Zero || Telapsed == TimeSpan.Zero) {
					string s = (Lang == "JP") ? "タイマー未設定です．" : "Please set the timer first.";
					PopUpMessage(1500, s);
				} else {
					UpdateListView(ExtPtn);
					LblSLWindow.Content = (Lang == "JP") ? "Save as... で現在のタイマーに名前をつけて保存できます." + "（リストを右クリック → 他機能あり）" : "Click [Save as...] to store the current timer. (Context menu is also available)";
					btnSLOK.Content = FormattingName("$S$ave as...");
					btnSLOK.Tag = "Hozon";
					WLayout.Children.Remove(TimerWindow);
					WLayout.Children.Add(SaveLoadEditWindow);
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Save Setting error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		/// <summary>
		/// Same panel for loading, tagged "Hiraku"; its OK button then goes through CanLoadData.
		/// </summary>
		private void LoadSetting_Click(object sender, RoutedEventArgs e) {
			if (DTimer.IsEnabled) return;
			try {
				if (SLW_ContextMenu.Visibility == Visibility.Hidden) {
					SLW_ContextMenu.Visibility = Visibility.Visible;
					SLW_ContextMenu.IsOpen = false;
				}
				SLFileList.Header = (Lang == "JP") ? "手動保存されたタイマー一覧" : "Previously stored Timers";
				SLFileDate.Header = (Lang == "JP") ? "保存日時" : "Date stored";
				UpdateListView(ExtPtn);
				LblSLWindow.Content = (Lang == "JP") ? "タイマーを選択した上で Load ボタンで読み込みます." + "（リストを右クリック → 他機能あり）" : "Click [Load] to open a target timer after selecting it from the list above.";
				btnSLOK.Content = FormattingName("$L$oad");
				btnSLOK.Tag = "Hiraku";
				WLayout.Children.Remove(TimerWindow);
				WLayout.Children.Add(SaveLoadEditWindow);
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Load Setting error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		/// <summary>
		/// Opens the Windows Sound control panel (mmsys.cpl) so the output device can be changed;
		/// ignored during a run.
		/// </summary>
		private void SelectAudioDevice_Click(object sender, RoutedEventArgs e) {
			try {
				if (DTimer.IsEnabled) return;
				Process.Start("mmsys.cpl");   //オーディオデバイスの出力切り替え
			} catch ( Exception oe ) {
				MessageBox.Show( oe.Message, "Error on selecting audio device", MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}
		/// <summary>
		/// Switches the UI to English and resets the timer with SetTimer; a timer that has already
		/// shown time (Telapsed past one second) asks first, with No as the default. The InitMsg
		/// test happens before SetLanguage, while Str still holds the old language, so a first-run
		/// screen stays a first-run screen. ToJapanese mirrors this.
		/// </summary>
		private void ToEnglish(object sender, RoutedEventArgs e) {
			if (DTimer.IsEnabled || (Lang == "EN")) return;
			if (Telapsed > OneSec && MessageBox.Show("動作中のタイマーがリセットされます．よろしいですか？", "確認", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
			Lang = "EN";
			if (SessLabel.Content.ToString() == Str.InitMsg) {
				SetLanguage();
				SetTimer( FirstRun );
			} else {
				SetLanguage();
				SetTimer(NoChange);
			}
		}
		private void ToJapanese(object sender, RoutedEventArgs e) {
			if (DTimer.IsEnabled || (Lang == "JP")) return;
			if (Telapsed > OneSec && MessageBox.Show("Are you sure to reset the currently running timer?", "Caution", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
			Lang = "JP";
			if (SessLabel.Content.ToString() == Str.InitMsg) {
				SetLanguage();
				SetTimer( FirstRun );
			} else {
				SetLanguage();
				SetTimer(NoChange);
			}
		}
		/// <summary>
		/// Start and pause on one button. Pausing stops DTimer, saves the session text in
		/// btnStart.Tag and re-enables the other buttons; starting resets Tstart to now and Tcount
		/// to one second but keeps Telapsed, so a resumed run continues where it stopped and shows
		/// its next second one second later. A finished run without CntExTime must be reset first.
		/// </summary>
		private void BtnStart_Click(object sender, RoutedEventArgs e)  {
			if (Ttogo == TimeSpan.Zero) {
				string msg = (Lang == "JP") ? "タイマーを設定してください" : "The timer is not ready.";
				PopUpMessage(1000, msg);
			} else if (!CntExTime && StartBell == 0) {
				string msg = (Lang == "JP") ? "リセットしてください" : "Please reset the timer.";
				PopUpMessage(1000, msg);
			} else {
				SetFontforSessionLabel(Str.Lbl[0]);
				if (DTimer.IsEnabled) {
					DTimer.Stop();
					btnStart.Content = FormattingName("Re$s$tart");
					btnSet.IsEnabled = true;
					btnQuit.IsEnabled = true;
					btnReset.IsEnabled = true;
					btnStart.Tag = SessLabel.Content;
					SessLabel.Content = (Lang == "JP") ? "（一時停止）" : "(Paused)";
				} else if ( !DTimer.IsEnabled ) {
					Tstart = new TimeSpan(DateTime.Now.Ticks);
					Tcount = OneSec;
					DTimer.Start();
					btnStart.Content = FormattingName("$P$ause");
					if (btnStart.Tag == null) {
						// Without a saved text the label follows the stage: 3 means the discussion
						// is under way.
						SessLabel.Content = (StartBell != 3) ? Str.Lbl[0] : Str.Lbl[1];
					} else {
						SessLabel.Content = btnStart.Tag;
						btnStart.Tag = null;
					}
					btnSet.IsEnabled = false;
					btnQuit.IsEnabled = false;
					btnReset.IsEnabled = false;
				}
			}
		}
		/// <summary>
		/// Skipped when no timer is set or the display already shows the ready text, i.e. nothing
		/// has run since the last reset.
		/// </summary>
		private void BtnReset_Click(object sender, RoutedEventArgs e) {
			if (Ttogo == TimeSpan.Zero || SessLabel.Content.ToString() == Str.Ready) return;
			SetTimer( NoChange );
		}
		/// <summary>
		/// Copies the current state into the settings panel. Times are shown in minutes with up to
		/// three decimals: the test timer's 3-second first chime appears as 0.05 and its 6-second
		/// presentation as 0.1.
		/// </summary>
		private void BtnSettings_Click(object sender, RoutedEventArgs e) {
			string fmt="#0.###";
			try {
				CkbBell1.IsChecked = RingBell1;
				CkbBell2.IsChecked = RingBell2;
				CkbBell3.IsChecked = RingBell3;
				CkbEch.IsChecked = RingBell;
				CkbExT.IsChecked = CntExTime;
				CkbCnt.IsChecked = CntDown;
				PRtimeValue.Text = Tpresent.TotalMinutes.ToString(fmt);
				QAtimeValue.Text = Tdiscuss.TotalMinutes.ToString(fmt);
				BelltimeValue.Text = Tchime.TotalMinutes.ToString(fmt);
				PrCaption.Text = Str.Lbl[0];
				QACaption.Text = Str.Lbl[1];
				WLayout.Children.Remove(TimerWindow);
				WLayout.Children.Add(SettingWindow);
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Open Setting-page error", MessageBoxButton.OK, MessageBoxImage.Warning);
			}
		}
		private void BtnQuit_Click(object sender, RoutedEventArgs e) {
			Application.Current.Shutdown();
		}
		/// <summary>
		/// Lets the M key that opens the timer menu also close it.
		/// </summary>
		private void ContextMenu_KeyDown(object sender, KeyEventArgs e) {
			if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.M) TimerWindow.ContextMenu.IsOpen=false;
		}
		/// <summary>
		/// Handles single keys on key-down. The guard drops both Alt keys and a repeat of the last
		/// key, then records the key in KeyArray for the chord checks in KeysReleased. On the timer
		/// panel S, P, R, T, M and Q act only while their button is enabled, which leaves just S
		/// and P usable during a run; PageUp and PageDown resize the time label, and with Ctrl the
		/// session label.
		/// </summary>
		private void KeysPressed(object sender, KeyEventArgs e) {
			if (!(CurrentKey != "[" + e.Key.ToString() + "]" && e.Key != Key.LeftAlt) || e.Key == Key.RightAlt) return; //Avoiding key-R as "Restart"
			CurrentKey = "[" + e.Key.ToString() + "]";
			KeyArray = KeyArray + CurrentKey;
			if (TimerWindow.IsVisible) {
				if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.S && btnStart.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					if (!DTimer.IsEnabled)  BtnStart_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.P && btnStart.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					if (DTimer.IsEnabled)   BtnStart_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.R && btnReset.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					BtnReset_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.T && btnSet.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					BtnSettings_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.M && btnSet.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					TimerWindow.ContextMenu.PlacementTarget = btnReset;
					TimerWindow.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Top;
					TimerWindow.ContextMenu.IsOpen = true;
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Q && btnQuit.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					string Msg = (Lang == "JP") ? "タイムキーパーを終了しますか？" : "Are you sure to quit this app.?";
					string Cap = (Lang == "JP") ? "アプリの終了確認" : "Confirmation";
					if ( MessageBox.Show( Msg, Cap , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) return;
					BtnQuit_Click(null,null);
				} else if ((e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Prior) || (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Next)) {
					ChangeFontSizeByKey(TimeLabel, e);
				} else if ((e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Prior) || (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Next)) {
					ChangeFontSizeByKey(SessLabel, e);
				}
			} else if (SettingWindow.IsVisible) {
				// The settings panel takes Enter and Esc when setting a timer (Tag null) and S and
				// B when editing a preset (Tag set), matching the underlined button captions.
				if (e.KeyboardDevice.Modifiers==ModifierKeys.None && btnSettingOK.Tag == null && e.Key==Key.Return) {
					BtnSettingOK_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && btnSettingOK.Tag != null && e.Key==Key.S) {
					BtnSettingOK_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && btnSettingOK.Tag != null && e.Key==Key.B) {
					BtnSettingCancel_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && btnSettingOK.Tag == null && e.Key==Key.Escape) {
					BtnSettingCancel_Click(null,null);
				}
			}
		}
		/// <summary>
		/// Handles Ctrl chords on key-up. Ctrl+D is matched against KeyArray, the exact key
		/// sequence, while the others test the Modifiers state; each command needs btnSet enabled,
		/// so none runs during a timer run. Unmatched keys clear the chord state. On the list panel
		/// Esc cancels, Delete removes files except in edit mode, and the letter underlined on the
		/// OK button for the current tag triggers it.
		/// </summary>
		private void KeysReleased(object sender, KeyEventArgs e) {
			if (TimerWindow.IsVisible) {
				if ( (KeyArray == "[" + Key.LeftCtrl.ToString() + "]["	 + Key.D.ToString() + "]" && btnSet.IsEnabled && e.Key==Key.D) ||
				   (KeyArray == "[" + Key.RightCtrl.ToString() + "][" + Key.D.ToString() + "]"	 && btnSet.IsEnabled && e.Key==Key.D))
					Doctor_Click(null,null);
				else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.M && btnSet.IsEnabled) {
					if (e.Key == Key.M)	Master_Click(null, null);
					else				KeyArray = string.Empty;
					} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.B && btnSet.IsEnabled) {
					Bachelor_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.R && btnSet.IsEnabled) {
					IRProj_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.I && btnSet.IsEnabled) {
					MidTerm_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.E && btnSet.IsEnabled) {
					ToEnglish(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.J && btnSet.IsEnabled) {
					ToJapanese(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.S && btnSet.IsEnabled && btnStart.Tag == null) {
					// Ctrl+S is refused while paused, when btnStart.Tag holds the saved session
					// text.
					if (e.Key == Key.S) {
						KeyArray = CurrentKey = string.Empty;
						SaveSetting_Click(null,null);
					} else KeyArray = string.Empty;
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.L && btnSet.IsEnabled) {
					KeyArray = CurrentKey = string.Empty;
					LoadSetting_Click(null,null);
				} else if ((e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Prior) ||
				   (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Next)) {
					// Removes only the PageUp or PageDown entry, so Ctrl stays recorded for the
					// next press while it is held.
					KeyArray = KeyArray.Replace("[" + e.Key.ToString() + "]", "");
					CurrentKey = string.Empty;
				} else {
					KeyArray = CurrentKey = string.Empty;
				}
			} else if (SaveLoadEditWindow.IsVisible) {
				if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Escape) {
					KeyArray = CurrentKey = string.Empty;
					SLW_btnSLCancel_Click(null,null);
				} else if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Delete && btnSLOK.Tag.ToString() != "Henshuu") {
					KeyArray = CurrentKey = string.Empty;
					SLW_DeleteSelectedFiles();
				} else if ((e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.C && btnSLOK.Tag.ToString() == "Tojiru") ||
				   (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.S && btnSLOK.Tag.ToString() == "Hozon") ||
				   (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.L && btnSLOK.Tag.ToString() == "Hiraku") ||
				   (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.E && btnSLOK.Tag.ToString() == "Henshuu")) {
					KeyArray = CurrentKey = string.Empty;
					SLW_btnSLOK_Click(btnSLOK,null);
				} else {
					KeyArray = CurrentKey = string.Empty;
				}
			} else {
				KeyArray = CurrentKey = string.Empty;
			}
		}
		/// <summary>
		/// Steps the time label by 5 between 200 and 600 and the session label by 2 between 20 and
		/// 400; the bound is tested before the step, so e.g. 599 can still grow to 604. Any call
		/// marks the sizes as user-set.
		/// </summary>
		private void ChangeFontSizeByKey(Label sender, KeyEventArgs e) {
			if (sender.Name == "TimeLabel") {
				if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Prior && TimeLabel.FontSize < 600) {
					TimeLabel.FontSize = TimeLabel.FontSize + 5;
				}
				if (e.KeyboardDevice.Modifiers==ModifierKeys.None && e.Key==Key.Next && TimeLabel.FontSize > 200) {
					TimeLabel.FontSize = TimeLabel.FontSize - 5;
				}
			} else if (sender.Name == "SessLabel") {
				if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Prior && SessLabel.FontSize < 400) {
					SessLabel.FontSize = SessLabel.FontSize + 2;
				}
				if (e.KeyboardDevice.Modifiers==ModifierKeys.Control && e.Key==Key.Next && SessLabel.FontSize > 20) {
					SessLabel.FontSize = SessLabel.FontSize - 2;
				}
			}
			Fntsize_Adjusted = true;
		}
		/// <summary>
		/// Wheel steps of 5 in either direction between 20 and 800, tested before the step; marks
		/// the sizes as user-set even when the sender is not a label.
		/// </summary>
		private void ChangeFontSizeByWheel(object sender, MouseWheelEventArgs e) {
			Label lbl = sender as Label;
			if (lbl != null) {
				if (e.Delta > 0 && lbl.FontSize < 800) lbl.FontSize = lbl.FontSize + 5;
				if (e.Delta < 0 && lbl.FontSize > 20) lbl.FontSize = lbl.FontSize - 5;
			}
			Fntsize_Adjusted = true;
		}
		/// <summary>
		/// Validates the three minute boxes, then applies them to the timer or, in preset-edit mode
		/// (btnSettingOK.Tag set), to the preset file. Each box must parse as a number in the
		/// current culture and be non-negative; the first bad box is reported and focused. Ordering
		/// and the 24-hour limit are then checked on values rounded by MyNormalize.
		/// </summary>
		private void BtnSettingOK_Click(object sender, RoutedEventArgs e)  {
			string msg, Cap;
			double inum;
			bool ftSetting = false;
			// Boxes are checked in this order, so the first-chime box is reported first.
			List<TextBox> objLst = new List<TextBox>() { BelltimeValue, PRtimeValue, QAtimeValue };
			foreach (TextBox v in objLst) {
				try {
					inum = Convert.ToDouble(v.Text.Trim());
					// A marker message lets the catch tell a negative number from a parse failure.
					if (inum < 0) throw new Exception("NegativeError");
				} catch (Exception oe) {
					if (oe.Message == "NegativeError") {
						msg = (Lang == "JP") ? "正の数値を入力してください." : "''Time'' can not be negative.";
						Cap = (Lang == "JP") ? "符号エラー" : "Negative Error";
					} else if ( String.IsNullOrEmpty(v.Text) ) {
						msg = (Lang == "JP") ? "時間を分単位で入力してください." : "Input time in minutes.";
						Cap = (Lang == "JP") ? "形式エラー" : "Format Error";
					} else {
						msg = (Lang == "JP") ? "数値ではない文字が入力されています." : "Only a positive number is available.";
						Cap = (Lang == "JP") ? "形式エラー" : "Format Error";
					}
					MessageBox.Show(msg, Cap, MessageBoxButton.OK, MessageBoxImage.Warning);
					v.SelectAll();
					v.Focus();
					return;
				}
			}
			// Equal first and second chimes pass here; SetTimer then drops the first chime.
			if (MyNormalize(BelltimeValue.Text.Trim()) > MyNormalize(PRtimeValue.Text.Trim())) {
				msg = (Lang == "JP") ? "第１鈴の時間を, 第2鈴 (発表時間) より短く設定してください." : "The 1st chime should be set earlier than the 2nd chime.";
				Cap = (Lang == "JP") ? "ベル時間エラー" : "Bell-time Error";
				MessageBox.Show(msg, Cap, MessageBoxButton.OK, MessageBoxImage.Warning);
				PRtimeValue.Focus();
				PRtimeValue.SelectAll();
			} else if (MyNormalize(PRtimeValue.Text.Trim()) + MyNormalize(QAtimeValue.Text.Trim()) >= 1440) {
				msg = (Lang == "JP") ? "発表時間と質疑応答時間を合わせて" + Environment.NewLine + "1440分 (24h) 以内に設定してください." : "Total time (= Presentation time + Discussion time)" + Environment.NewLine + "should be shorter than 1440 minutes or 24 hours.";
				Cap = (Lang == "JP") ? "全長時間オーバー" : "Time-length Error";
				MessageBox.Show(msg, Cap, MessageBoxButton.OK, MessageBoxImage.Warning);
				PRtimeValue.Focus();
				PRtimeValue.SelectAll();
			} else if (btnSettingOK.Tag == null) {
				// Only a real change of times marks the timer as changed; typing 12.02 where 12 is
				// set normalizes back to 12 and counts as no change.
				if (Tpresent != TimeSpan.FromMinutes(MyNormalize(PRtimeValue.Text.Trim())) ||
				   Tdiscuss != TimeSpan.FromMinutes(MyNormalize(QAtimeValue.Text.Trim())) ||
				   Tchime != TimeSpan.FromMinutes(MyNormalize(BelltimeValue.Text.Trim()))) {
					Tchime = TimeSpan.FromMinutes(MyNormalize(BelltimeValue.Text.Trim()));
					Tpresent = TimeSpan.FromMinutes(MyNormalize(PRtimeValue.Text.Trim()));
					Tdiscuss = TimeSpan.FromMinutes(MyNormalize(QAtimeValue.Text.Trim()));
					ftSetting = true;
				}
				// A hand-set timer loses its preset title; the test timer becomes a normal Preset
				// one only once it is long enough, at least 5 minutes of presentation and 2 of
				// discussion.
				if (HappyoType != "Test" && ftSetting) {
					HappyoTitle["JP"] = string.Empty;  //Required for Lang property to go back to Preset
					HappyoTitle["EN"] = string.Empty;  //Required for Lang property to go back to Preset
				} else if (HappyoType == "Test" && Tpresent >= new TimeSpan(0, 5, 0) && Tdiscuss >= new TimeSpan(0, 2, 0)) {
					HappyoType = "Preset";
					HappyoTitle["JP"] = string.Empty;
					HappyoTitle["EN"] = string.Empty;
					SetLanguage();
				}
				// Captions edited away from the defaults make the timer Manual, which SetLanguage
				// then leaves untouched.
				if (PrCaption.Text != PR_SessionLabel[Lang] || QACaption.Text != QA_SessionLabel[Lang]) HappyoType = "Manual";
				// Toggling a single chime also counts as a change, so the summary blinks.
				if (RingBell1 != CkbBell1.IsChecked || RingBell2 != CkbBell2.IsChecked || RingBell3 != CkbBell3.IsChecked) ftSetting = true;
				Str.Lbl[0] = PrCaption.Text.Trim();
				Str.Lbl[1] = QACaption.Text.Trim();
				// IsChecked is nullable; comparing with true maps an indeterminate state to false.
				RingBell1 = CkbBell1.IsChecked == true;
				RingBell2 = CkbBell2.IsChecked == true;
				RingBell3 = CkbBell3.IsChecked == true;
				RingBell = CkbEch.IsChecked == true;
				CntExTime = CkbExT.IsChecked == true;
				CntDown = CkbCnt.IsChecked == true;
				WLayout.Children.Remove(SettingWindow);
				WLayout.Children.Add(TimerWindow);
				if (ftSetting) SetTimer(Changed);   //ベル時間は変更された→タイマー編集
				else SetTimer(NoChange);    //ベル時間は不変→オプション設定
			} else {
				// KizonHappyoKai still holds the preset opened in SLW_btnSLOK_Click, so comparing
				// its Bell values tells whether anything needs saving.
				if (KizonHappyoKai.Bell1 != MyNormalize(BelltimeValue.Text.Trim()) ||
				   KizonHappyoKai.Bell2 != MyNormalize(PRtimeValue.Text.Trim()) ||
				   KizonHappyoKai.Bell3 != MyNormalize(QAtimeValue.Text.Trim())) {
					KizonHappyoKai.Bell1 = MyNormalize(BelltimeValue.Text.Trim());
					KizonHappyoKai.Bell2 = MyNormalize(PRtimeValue.Text.Trim());
					KizonHappyoKai.Bell3 = MyNormalize(QAtimeValue.Text.Trim());
					KizonHappyoKai.Save();
					msg = (Lang == "JP") ? "正常に更新されました．" : "Properly updated.";
					PopUpMessage(1000, msg);
				}
				// Returns to the preset list whether or not anything was saved.
				BtnSettingCancel_Click(null, null);
			}
		}
		/// <summary>
		/// Leaves the settings panel: from preset editing it restores the normal layout and reopens
		/// the preset list; otherwise it goes back to the timer without applying anything.
		/// </summary>
		private void BtnSettingCancel_Click(object sender, RoutedEventArgs e) {
			//btnSettingOK.Tag == null はＴｉｍｅｒ設定を行った処理であり，btnSettingOK.Tag != null は，Preset編集のプロセスである．
			if (btnSettingOK.Tag != null) {
				btnSettingOK.Tag = null;
				SettingWindowVisibleOrHidden( false );
				WLayout.Children.Remove(SettingWindow);
				EditPresetTimer_Click( null, null );
			} else {
				WLayout.Children.Remove(SettingWindow);
				WLayout.Children.Add(TimerWindow);
			}
		}
		/// <summary>
		/// Truncates minutes toward zero to a multiple of 0.05, i.e. 3 seconds: "7.38" gives 147.6,
		/// truncated to 147, times 0.05 = 7.35. Text that does not parse yields 0.
		/// </summary>
		private double MyNormalize(string val) {
			try {
				double d = Convert.ToDouble( val );
				d = Math.Truncate( d * 20 );
				return (d * 0.05);
			} catch {
				return 0;
			}
		}
		//SaveLoadEditWindow;SLW;
		private void SLW_lsvMenu_Click(object sender, RoutedEventArgs e) {
			// Runs the list's context-menu commands by MenuItem name; nothing runs while the name
			// dialog is open or in preset-edit mode.
			try {
				if (InputForm != null && InputForm.Visible) {
					InputForm.Focus();
					return;
				}
				if (btnSLOK.Tag.ToString() == "Henshuu") {
					string msg = (Lang == "JP") ? "編集モードでは無効です" : "Not available in Edit mode.";
					PopUpMessage(1500, msg);
					return;
				}
				switch ( ((MenuItem)sender).Name ) {
					case "TFileOpen":	
						SLW_LoadPreviousTimer( sender, e );
						break;
					case "TFileRename":	
						SLW_RenameSelectedFiles( sender );
						break;
					case "TFileDelete":		
						SLW_DeleteSelectedFiles();
						break;
					case "lsvRefresh":		
						UpdateListView(ExtPtn);
						break;
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "メニュー処理のエラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Open from the context menu reuses the OK path by switching the tag to load mode.
		/// </summary>
		private void SLW_LoadPreviousTimer(object sender, RoutedEventArgs e) {
			try {
				MenuItem mi = sender as MenuItem;
				if (mi != null && mi.Name == "TFileOpen") {
					btnSLOK.Tag = "Hiraku";
					SLW_btnSLOK_Click(null, null);
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "メニュー処理のエラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Renames exactly one selected timer; the MenuItem sender is carried into the name dialog,
		/// where it marks the OK action as a rename.
		/// </summary>
		private void SLW_RenameSelectedFiles(object sender) {
			try {
				if (TimerListView.SelectedItem == null) {
					string s = (Lang == "JP") ? "タイマーを選択して下さい" : "Plese select a target.";
					PopUpMessage(1000, s);
				} else if (TimerListView.SelectedItems.Count > 1) {
					string s = (Lang == "JP") ? "一つずつ選んでください" : "Please select one by one.";
					PopUpMessage(1000, s);
				} else {
					string s, msg = (Lang == "JP") ? "変更後の名前を入力して「OK」をクリックしてください." : "Input a new name, then clik [OK].";
					s = (Lang == "JP") ? "名前変更の確認" : "Confirmation for rename";
					OpenFormToGetFileName(sender, s, msg);
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "名前つけて保存のエラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Deletes all selected timers after one confirmation listing their names, then rebuilds
		/// the list.
		/// </summary>
		private void SLW_DeleteSelectedFiles() {
			try {
				if (TimerListView.SelectedItem == null) {
					string s = (Lang == "JP") ? "タイマーを選択して下さい" : "Select target(s) to delete.";
					PopUpMessage(1000, s);
				} else {
					ArrayList alst = new ArrayList();
					foreach (ItemInfo item in TimerListView.SelectedItems) {
						alst.Add(item.lstFileName);
					}
					string s = (Lang == "JP") ? "「" + string.Join("」, 「", (string[])alst.ToArray(typeof(string))) + "」 を削除しますか." : "Are you sure to delete the following item(s)?" + Environment.NewLine + string.Join("," + Environment.NewLine, (string[])alst.ToArray(typeof(string)));
					string cap = (Lang == "JP") ? "削除の確認" : "Confirmation";
					if (MessageBox.Show(s, cap , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
						foreach (ItemInfo item in TimerListView.SelectedItems) {
							File.Delete(item.lstFullName);
						}
						UpdateListView(ExtPtn);
					}
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "ファイル削除のエラー", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Does what btnSLOK.Tag says: "Hozon" saves, "Hiraku" loads through CanLoadData, "Henshuu"
		/// opens the selected preset in the settings panel, and any other value ("Tojiru" after a
		/// save) returns to the timer. More than one selected item is refused and the selection
		/// cleared.
		/// </summary>
		private void SLW_btnSLOK_Click(object sender, RoutedEventArgs e) {
			string msg, cap;
			string SelectedFile = string.Empty;

			try {
				if (InputForm != null && InputForm.Visible) {
					InputForm.Focus();
					return;
				}
				if (TimerListView.SelectedItems.Count > 1) {
					TimerListView.SelectedItem = null;
					msg = (Lang == "JP") ? "複数選択はできません" : "Multiple selection not allowed.";
					PopUpMessage(1500, msg);
					return;
				} else if (TimerListView.SelectedItems.Count == 1)
					SelectedFile = TimerListView.SelectedItem.ToString();

				// When File.Exists(SelectedFile) holds, the user confirms an overwrite and the
				// button becomes Close; otherwise the name dialog opens with this handler's
				// sender, which the dialog treats as a save when it is a Button.
				if (btnSLOK.Tag.ToString() == "Hozon") {
					if (File.Exists(SelectedFile)) {
						msg = (Lang == "JP") ? "\"" + ((ItemInfo)TimerListView.SelectedItem).lstFileName + "\"を上書きしますか." : "Do you want to overwrite \"" + ((ItemInfo)TimerListView.SelectedItem).lstFileName + "\"?";
						cap = (Lang == "JP") ? "上書きの確認" : "Overwrite confirmation";
						if (MessageBox.Show(msg, cap, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No) {
							TimerListView.SelectedItem = null;
							return;
						}
						SaveTimerToFile(SelectedFile);
						UpdateListView(ExtPtn);
						btnSLOK.Tag = "Tojiru";
						btnSLOK.Content = FormattingName("$C$lose");
						return;
					} else {
						msg = (Lang == "JP") ? "名前を付けて保存" : "Save as ...";
						cap = (Lang == "JP") ? "新しい名前を入力して「OK」をクリックしてください." : "Input a name then click OK button to save.";
						OpenFormToGetFileName(sender, msg, cap);
					}
				} else if (btnSLOK.Tag.ToString() == "Hiraku") {
					// Load mode needs a non-empty list and a selection before CanLoadData runs.
					if (!TimerListView.HasItems) {
						msg = (Lang == "JP") ? "既存データーはありません" : "No previous data.";
						PopUpMessage(1500, msg);
						return;
					} else if (TimerListView.SelectedItem == null) {
						msg = (Lang == "JP") ? "タイマーを選択して下さい" : "Plese select a target.";
						PopUpMessage(1500, msg);
						return;
					} else if (CanLoadData(SelectedFile)) {
						btnSLOK.Tag = null;
						WLayout.Children.Remove(SaveLoadEditWindow);
						WLayout.Children.Add(TimerWindow);
						SetTimer(Changed);
					}
				} else if (btnSLOK.Tag.ToString() == "Henshuu") {
					if (TimerListView.SelectedItem == null) {
						msg = (Lang == "JP") ? "発表会を選択して下さい" : "Plese select a target.";
						PopUpMessage(1500, msg);
						return;
					} else {
						// Loads the preset into the shared object and shows its minutes with up to
						// three decimals; the "Edit" tag puts BtnSettingOK_Click into preset mode.
						KizonHappyoKai.File = SelectedFile;
						if (!KizonHappyoKai.Load()) return;
						BelltimeValue.Text = KizonHappyoKai.Bell1.ToString("#0.###");
						PRtimeValue.Text = KizonHappyoKai.Bell2.ToString("#0.###");
						QAtimeValue.Text = KizonHappyoKai.Bell3.ToString("#0.###");
						LblEditFile.Content = (Lang == "JP") ? System.IO.Path.GetFileNameWithoutExtension(SelectedFile) + "発表会の" + Environment.NewLine + "各時間を編集のうえ保存できます．" : "You can edit and save the time-values above for" + Environment.NewLine + "the " + System.IO.Path.GetFileNameWithoutExtension(SelectedFile) + ".";
						SettingWindowVisibleOrHidden( true );
						btnSettingOK.Tag = "Edit";
						btnSLOK.Tag = null;
						WLayout.Children.Remove(SaveLoadEditWindow);
						WLayout.Children.Add(SettingWindow);
					}
				} else {
					btnSLOK.Tag = null;
					WLayout.Children.Remove(SaveLoadEditWindow);
					WLayout.Children.Add(TimerWindow);
					SetTimer(NoChange);
				}
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Error on save/load/edit", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// HiddenFlag true switches the settings panel to preset editing: the timer-only controls
		/// collapse, freeing their layout space, the backgrounds turn orange and the buttons read
		/// Save update and Back. False restores the timer-setting layout and clears the file note.
		/// </summary>
		private void SettingWindowVisibleOrHidden( bool HiddenFlag ) {
			Visibility visblty;
			if ( HiddenFlag ) { 
				visblty = Visibility.Collapsed;
				LblEditFile.Visibility = Visibility.Visible;
				SettingTimesCanvas.Background = new SolidColorBrush( Color.FromRgb( 255, 165, 0 ) );
				SWGrid.Background = new SolidColorBrush(Color.FromRgb(255, 165, 0 ) );
				btnSettingOK.Content = FormattingName( "$S$ave update" );
				btnSettingCancel.Content = FormattingName( "$B$ack" );
			} else  { 
				visblty = Visibility.Visible;
				LblEditFile.Content = string.Empty;
				LblEditFile.Visibility = Visibility.Collapsed;
				SettingTimesCanvas.Background = new SolidColorBrush(Color.FromRgb(168, 202, 240));
				SWGrid.Background = new SolidColorBrush(Color.FromRgb(224, 236, 250));
				btnSettingOK.Content = FormattingName( "OK ($Enter$)" );
				btnSettingCancel.Content = FormattingName( "Cancel ($Esc$)" );
			}
			PrCaptionTitle.Visibility = visblty;
			PrCaption.Visibility = visblty;
			QACaptionTitle.Visibility = visblty;
			QACaption.Visibility = visblty;
			LblBOnOff.Visibility = visblty;
			CkbBell1.Visibility = visblty;
			CkbBell2.Visibility = visblty;
			CkbBell3.Visibility = visblty;
			CkbEch.Visibility = visblty;
			CkbExT.Visibility  = visblty;
			CkbCnt.Visibility = visblty;
		}
		/// <summary>
		/// The master chime box enables the three single-chime boxes.
		/// </summary>
		private void CkbEch_Checked(object sender, RoutedEventArgs e) {
			CkbBell1.IsEnabled = true;
			CkbBell2.IsEnabled = true;
			CkbBell3.IsEnabled = true;
		}
		/// <summary>
		/// Unchecking clears RingBell1 to RingBell3 at once, before OK is pressed.
		/// </summary>
		private void CkbEch_Unchecked(object sender, RoutedEventArgs e) {
			CkbBell1.IsChecked = false; RingBell1 = false;
			CkbBell2.IsChecked = false; RingBell2 = false;
			CkbBell3.IsChecked = false; RingBell3 = false;
			CkbBell1.IsEnabled = false;
			CkbBell2.IsEnabled = false;
			CkbBell3.IsEnabled = false;
		}
		/// <summary>
		/// Returns to the timer without calling SetTimer, so the display is left as it was.
		/// </summary>
		private void SLW_btnSLCancel_Click(object sender, RoutedEventArgs e) {
			try {
				if (InputForm != null && InputForm.Visible) {
					InputForm.Focus();
					return;
				}
				btnSLOK.Tag = null;
				WLayout.Children.Remove(SaveLoadEditWindow);
				WLayout.Children.Add(TimerWindow);
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Error on cancel", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// A plain left click on the list clears the selection.
		/// </summary>
		private void TimerListView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
			try {
				TimerListView.SelectedItem = null;
			} catch (Exception oe) {
				MessageBox.Show(oe.Message, "Error on mouse-manipulation", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		//Additionals
		private void UpdateListView(string Filextn ) {
			// Lists the files in DataPath whose extension matches Filextn case-insensitively,
			// sorted by path, each with its last write time as text, and binds them through a new
			// CollectionViewSource set as the list's DataContext.
			try {
				CollectionViewSource cvs = new CollectionViewSource();
				ObservableCollection<ItemInfo> itemList = new ObservableCollection<ItemInfo>();
				string[] files = Directory.GetFiles(DataPath);
				Array.Sort(files);
				foreach (string file in files) {
					if (Regex.IsMatch(Path.GetExtension(file), Filextn, RegexOptions.IgnoreCase)) {
						itemList.Add(new ItemInfo(file, File.GetLastWriteTime(file).ToString(" yyyy/MM/dd HH:mm:ss")));
					}
				}
				cvs.Source = itemList;
				TimerListView.DataContext = cvs;
				cvs.View.Refresh();
            } catch (Exception oe) {
				MessageBox.Show(oe.Message, "Error on updating listview", MessageBoxButton.OK, MessageBoxImage.Error);
			}

		}
		/// <summary>
		/// Builds a TextBlock from a caption in which text between two '$' is underlined. Example:
		/// "Re$s$tart" finds '$' at 2 and 4 and yields "Re", an underlined "s", then "tart"; "OK
		/// ($Enter$)" underlines Enter. A caption without '$' becomes plain text, and any exception
		/// returns null.
		/// </summary>
		private TextBlock FormattingName(String namae)  {
			int i, j = -1;
			List<int> idx = new List<int>();
			TextBlock txtBlk = new TextBlock();
			try {
				// Collects every '$' position, searching from just after the previous one to the
				// end.
				while ((i= namae.IndexOf("$", j + 1, namae.Length - j - 1)) >= 0) 
					{	idx.Add(i); j = i;	}
				if (idx.Count == 0) {
					txtBlk.Inlines.Add(namae);
					return txtBlk;
				}
				// Plain text before the first marker.
				if (idx[0] != 0) txtBlk.Inlines.Add(namae.Substring(0, idx[0]));
				// Each step of k uses one pair of markers: the underlined text between idx[k] and
				// idx[k+1], then the plain text up to the next marker.
				for (int k = 0; k <= idx.Count/2; k = k+2) {
					txtBlk.Inlines.Add(new Run(namae.Substring(idx[k]+1, idx[k+1] - idx[k] - 1))				{TextDecorations = TextDecorations.Underline});
					if (k + 2 < idx.Count) { txtBlk.Inlines.Add(namae.Substring(idx[k+1]+1, idx[k+2] - idx[k+1] - 1)); }
				}
				// Plain text after the last marker.
				if (idx[idx.Count - 1] < namae.Length) txtBlk.Inlines.Add(namae.Substring(idx[idx.Count - 1]+1));
			} catch (Exception) { return null; }
			return txtBlk;
		}
		/// <summary>
		/// Shows Msg in a borderless, topmost 500×80 WinForms form centred on screen for t
		/// milliseconds, blocking the caller until the worker's sleep ends, then closes and
		/// disposes the form. While one is shown, further calls return at once; completion clears
		/// that flag and the key-chord state.
		/// </summary>
		private void PopUpMessage(int t, string Msg) {
			BackgroundWorker bgWorker = new BackgroundWorker();
			bgWorker.DoWork += (s, evt) => { Thread.Sleep(t); };
			bgWorker.RunWorkerCompleted += (s, evt) => { IsPopUp = false; KeyArray = CurrentKey = string.Empty; };
			try {
				if (IsPopUp) return;
				WinForms.Form wf = new WinForms.Form();
				WinForms.Label lbl = new WinForms.Label();
				wf.FormBorderStyle = WinForms.FormBorderStyle.None;
				wf.StartPosition = WinForms.FormStartPosition.CenterScreen;
				wf.Size = new WfSys.Size(500, 80);
				wf.TopMost = true;
				wf.BackColor = WfSys.Color.Azure;
				lbl.ForeColor = WfSys.Color.MediumBlue;
				lbl.Font = new WfSys.Font(lbl.Font.Name, 12, WfSys.FontStyle.Bold);
				lbl.Location = new WfSys.Point(0, 20);
				lbl.TextAlign = WfSys.ContentAlignment.MiddleCenter;
				// With the label at (0, 20) this gives 500×40.
				lbl.Size = new WfSys.Size(wf.Width - 2 * lbl.Left, wf.Height - 2 * lbl.Top);
				lbl.Text = Msg;
				wf.Controls.Add(lbl);
				wf.Show();
				if (!bgWorker.IsBusy) bgWorker.RunWorkerAsync();
				IsPopUp = true;
				// The loop spins until the worker finishes, pumping messages so the popup and the
				// main window keep responding.
				while (true) {
					WinForms.Application.DoEvents();
					if (!bgWorker.IsBusy) {
						wf.Close();
						wf.Dispose();
						break;
					}
				}
			} catch (Exception) { }
		}
		/// <summary>
		/// Builds and shows the modeless name dialog, with a larger layout when any screen is wider
		/// than 1920 pixels. The sender goes into btnOK.Tag: a WPF Button means save, a MenuItem
		/// means rename. InputForm keeps the form so other handlers can refocus it, and FormClosed
		/// disposes it.
		/// </summary>
		private void OpenFormToGetFileName(object sender,string FormText, string LabelTxt) {
			try {
				int PWidth=0;
				WinForms.Label FLbl;
				WinForms.TextBox TxtBxFN;
				WinForms.Button btnOK,btnCancel;
				foreach (System.Windows.Forms.Screen item in System.Windows.Forms.Screen.AllScreens)
				{
					if(item.Bounds.Width > PWidth) PWidth=item.Bounds.Width;
				}
				InputForm = new WinForms.Form();
				FLbl = new WinForms.Label();
				TxtBxFN = new WinForms.TextBox();
				btnOK = new WinForms.Button();
				btnCancel = new WinForms.Button();
				if(PWidth > 1920) {
					InputForm.Size = new WfSys.Size(570, 230);
					FLbl.Size = new WfSys.Size(540, 30);	// ラベル
					TxtBxFN.Size = new WfSys.Size(500, 55);	// 入力ファイル名
					btnOK.Size = new WfSys.Size(180, 45);	// OK
					btnCancel.Size = new WfSys.Size(180, 45);	// キャンセル
					TxtBxFN.Location = new WfSys.Point(22, 50);
					btnOK.Location = new WfSys.Point(24, 100);
					btnCancel.Location = new WfSys.Point(340, 100);
				} else {
					InputForm.Size = new WfSys.Size(360, 160);
					FLbl.Size = new WfSys.Size(300, 25);	// ラベル
					TxtBxFN.Size = new WfSys.Size(300, 25);	// 入力ファイル名
					btnOK.Size = new WfSys.Size(100, 25);	// OK
					btnCancel.Size = new WfSys.Size(100, 25);	// キャンセル
					TxtBxFN.Location = new WfSys.Point(22, 40);
					btnOK.Location = new WfSys.Point(24, 75);
					btnCancel.Location = new WfSys.Point(220, 75);
				}
				InputForm.FormBorderStyle = WinForms.FormBorderStyle.FixedDialog;
				InputForm.StartPosition = WinForms.FormStartPosition.CenterScreen;
				InputForm.MinimizeBox = false;
				InputForm.MaximizeBox = false;
				InputForm.Text = FormText;
				InputForm.TopMost = true;
				InputForm.FormClosed += new WinForms.FormClosedEventHandler(InputForm_FormClosed);

				FLbl.Location = new WfSys.Point(22, 15);
				FLbl.Font = new WfSys.Font(FLbl.Font.Name, 10, WfSys.FontStyle.Regular);
				FLbl.Text = LabelTxt;
				TxtBxFN.Font = new WfSys.Font(TxtBxFN.Font.Name, 12, WfSys.FontStyle.Regular);
				TxtBxFN.BorderStyle = WinForms.BorderStyle.FixedSingle;
				TxtBxFN.PreviewKeyDown += new WinForms.PreviewKeyDownEventHandler(InputForm_TextBoxFN_PreviewKeyDown);
				TxtBxFN.KeyDown += new WinForms.KeyEventHandler(InputForm_TextBoxFN_KeyDown);

				btnOK.FlatStyle = WinForms.FlatStyle.Flat;
				btnOK.FlatAppearance.BorderColor = WfSys.Color.RoyalBlue;
				btnOK.FlatAppearance.MouseOverBackColor = WfSys.Color.LightSkyBlue;
				btnOK.TextAlign = WfSys.ContentAlignment.MiddleCenter;
				btnOK.Font = new WfSys.Font(btnOK.Font.Name, 12);
				btnOK.Text = "OK";
				btnOK.Tag = sender;
				btnOK.Click += new EventHandler(InputForm_OKButton_Click);
				btnCancel.Text = "Cancel";
				btnCancel.FlatStyle = WinForms.FlatStyle.Flat;
				btnCancel.FlatAppearance.BorderColor = WfSys.Color.RoyalBlue;
				btnCancel.FlatAppearance.MouseOverBackColor = WfSys.Color.LightSkyBlue;
				btnCancel.TextAlign = WfSys.ContentAlignment.MiddleCenter;
				btnCancel.Font = new WfSys.Font(btnCancel.Font.Name, 12);
				btnCancel.Click += new EventHandler(InputForm_CancelButton_Click);

				InputForm.Controls.Add(FLbl);
				InputForm.Controls.Add(TxtBxFN);
				InputForm.Controls.Add(btnCancel);
				InputForm.Controls.Add(btnOK);
				InputForm.Show();
			} catch ( Exception oe ) {
				MessageBox.Show( oe.Message, "フォームのオープンエラー", MessageBoxButton.OK, MessageBoxImage.Error );
			}
		}
		/// <summary>
		/// Marks Escape as an input key so the text box's KeyDown receives it.
		/// </summary>
		private void InputForm_TextBoxFN_PreviewKeyDown(object sender, WinForms.PreviewKeyDownEventArgs e) {
			switch (e.KeyCode) {
				case WinForms.Keys.Escape:
					e.IsInputKey = true;
					break;
			}
		}
		private void InputForm_TextBoxFN_KeyDown(object sender, WinForms.KeyEventArgs e) {
			// inputForm内のテクストボックスでのキー操作
			// ①OKボタンを反応させるenter入力
			// ②Escでキャンセル
			try {
				// Finds the buttons by caption: the one reading "OK" is OK and any other button is
				// Cancel.
				WinForms.Form wf = ((WinForms.TextBox)sender).FindForm();
				WinForms.Button btnOK = null;
				WinForms.Button btnCancel = null;
				foreach (Object contl in wf.Controls) {
					if (contl is WinForms.Button) {
						if ( ((WinForms.Button)contl).Text == "OK")
							btnOK = (WinForms.Button)contl;
						else
							btnCancel = (WinForms.Button)contl;
					}
				}
				// Enter clicks OK and Escape clicks Cancel, only without modifiers.
				if (e.KeyCode == WinForms.Keys.Return && e.Modifiers == WinForms.Keys.None)
					btnOK.PerformClick();
				else if (e.KeyCode == WinForms.Keys.Escape && e.Modifiers == WinForms.Keys.None)
					btnCancel.PerformClick();
			} catch (Exception ) { }
		}
		/// <summary>
		/// Validates the typed name and saves or renames depending on what btnOK.Tag holds. Empty
		/// names and names containing / : ; \ " &lt; &gt; | ? * are refused and focus returns to
		/// the box. A save asks before overwriting DataPath\name.tkr and turns the list button into
		/// Close; a rename to an existing name is refused.
		/// </summary>
		private void InputForm_OKButton_Click(object sender, EventArgs e) {
			string msg,cap;
			string fname = string.Empty;
			WinForms.TextBox TxtBxFN=null;
			WinForms.Form wf = ((WinForms.Button)sender).FindForm();
			char[] invalids = Path.GetInvalidFileNameChars();
			try {
				foreach (Object v in wf.Controls) {
					if (v is System.Windows.Forms.TextBox)
					{
						TxtBxFN = (WinForms.TextBox)v;
						fname = TxtBxFN.Text.Trim();
						break;
					}
				}
				if (string.IsNullOrEmpty(fname)) {
					msg = (Lang == "JP") ? "名前を入力してください." : "Input a target name.";
					cap = (Lang == "JP") ? "名前未入力" : "No input";
					MessageBox.Show(msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
					TxtBxFN.Focus();
					return;
				} else if (Regex.IsMatch(fname, @"[/:;\\""<>|?*]", RegexOptions.IgnoreCase)) {
					msg = (Lang == "JP") ? "名前に無効な文字 (記号) が含まれています." : "Invalid character(s) found in the name.";
					cap = (Lang == "JP") ? "無効な文字" : "Invalid character";
					MessageBox.Show(msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
					TxtBxFN.Focus();
					return;
				} else {
					// A WPF Button sender means save.
					if (((WinForms.Button)sender).Tag is Button) {
						if (File.Exists(System.IO.Path.Combine(DataPath, fname + ExtPtn))) {
							msg = (Lang == "JP") ? "「" + fname + "」 は既に存在しています．上書きしますか." : "\"" + fname + "\" is existing. Are you sure to overwrite it?";
							cap = (Lang == "JP") ? "上書きの確認" : "Overwrite Confirmation";
							if (MessageBox.Show(msg, cap , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.No)
							{    
								TxtBxFN.Focus();
								return;
							}
						}
						SaveTimerToFile(Path.Combine(DataPath, fname + ExtPtn));
						btnSLOK.Tag = "Tojiru";
						btnSLOK.Content = FormattingName("$C$lose");
					} else if (((WinForms.Button)sender).Tag is MenuItem) {
						// Renaming to the current name closes the dialog without touching the
						// file.
						if (((ItemInfo)TimerListView.SelectedItem).lstFileName == fname) {
							if (wf.Visible) wf.Close();
							return;
						}
						if (File.Exists(System.IO.Path.Combine(DataPath, fname + ExtPtn))) {
							msg = (Lang == "JP") ? "「" + fname + "」 は既に存在しています．別の名前を指定してください．" : "\"" + fname + "\" is already existing. Please use another name.";
							cap = (Lang == "JP") ? "名前の重複" : "Name duplicated";
							MessageBox.Show(msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
							return;
						}
						File.Move(TimerListView.SelectedItem.ToString(), Path.Combine(DataPath, fname + ExtPtn));
					}
					if (wf.Visible) wf.Close();
					UpdateListView(ExtPtn);
				}
			} catch (Exception oe) {
				// System messages have the Japanese word for path replaced by the one for name
				// before display.
				MessageBox.Show( oe.Message.Replace("パス","名前"), "Error on input form", MessageBoxButton.OK, MessageBoxImage.Error );
				TxtBxFN.SelectAll();
				TxtBxFN.Focus();
			}
		}
		private void InputForm_CancelButton_Click(object sender, EventArgs e) {
			//ダイアログを閉じる
			try {
				WinForms.Form wf = ((WinForms.Button)sender).FindForm();
				if (wf.Visible) wf.Close();
			} catch(Exception) { }
		}
		/// <summary>
		/// Disposes the dialog once it closes by any route.
		/// </summary>
		private void InputForm_FormClosed(object sender, WinForms.FormClosedEventArgs e) {
			InputForm.Dispose();
		}
		/// <summary>
		/// Reads a .tkr file of key=value lines and, if valid, applies it to the timer fields;
		/// returns false on failure. ieq counts recognised lines and SaveTimerToFile writes 10, so
		/// fewer than 10 marks an older or foreign format and offers deletion. Values that fail to
		/// convert jump to the format warning. SetLanguage runs last, so the stored session names
		/// survive only for Manual timers; Preset and Test reset them to the defaults.
		/// </summary>
		private bool CanLoadData(string FN) {
			string msg, rline;
			string Lid="", Tmt="", LPl="", LDl="";
			double ft1=0, ft2=0, ft3=0;
			bool f1 = true, f2 = false, f3 = false;

			string ptn = @"^(Lang|TmrType|BelTime|PrTime|QATime|PrLabel|QALabel|RingBell|Bell1|Bell2|Bell3|CntExTime|CntDown)=(.+)$";
			using (StreamReader sr = new StreamReader(FN, Encoding.Unicode)){
				try {
					int ieq = 0;	//format check flag
					while (sr.Peek() >=  0) {
						rline = sr.ReadLine();
						MatchCollection mt = Regex.Matches(rline, ptn, RegexOptions.IgnoreCase);
						foreach (Match mch in mt) {
							GroupCollection gc = mch.Groups;
							switch (gc[1].Value) {
								case "Lang":
									Lid=gc[2].Value.Trim(); ieq++;
									break;
								case "TmrType":
									// "Default" is read as Preset.
									if (gc[2].Value.Trim()=="Default") Tmt="Preset"; else Tmt=gc[2].Value.Trim();
									ieq++;
									break;
								case "BelTime":
									ft1=Convert.ToDouble(gc[2].Value.Trim()); ieq++;
									break;
								case "PrTime":
									ft2=Convert.ToDouble(gc[2].Value.Trim()); ieq++;
									break;
								case "QATime":
									ft3=Convert.ToDouble(gc[2].Value.Trim()); ieq++;
									break;
								case "PrLabel":
									LPl=gc[2].Value.Trim(); ieq++;
									break;
								case "QALabel":
									LDl=gc[2].Value.Trim(); ieq++;
									break;
								case "RingBell":
									f1=Convert.ToBoolean(gc[2].Value.Trim()); ieq++;
									break;
								case "CntExTime":
									f2=Convert.ToBoolean(gc[2].Value.Trim()); ieq++;
									break;
								case "CntDown":
									f3=Convert.ToBoolean(gc[2].Value.Trim()); ieq++;
									break;
							}
						}
					}
					// $BeltFile.tkr形式不一致のため表示し削除する
					msg = (Lang == "JP") ? "このタイマー（" + System.IO.Path.GetFileNameWithoutExtension(FN) + "）は，本バージョンにはに対応しません。"
							+ Environment.NewLine + "削除しますか。" : "The timer '" + System.IO.Path.GetFileNameWithoutExtension(FN) + 
							"' doesn't support this version." + Environment.NewLine + "Do you want to delete it?";
					string cap = (Lang == "JP") ? "無効なタイマー" : "Invalid timer";
					if (ieq < 10) {
						if (MessageBox.Show(msg, cap , MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
							// Closes the reader first so the file is no longer held open when
							// deleted.
							sr.Close();
							File.Delete(FN);
							UpdateListView(ExtPtn);
						}
						return false;
					}

					if (!CheckTimeFormat(ft1, ft2, ft3)) return false;

					#region タイマーのロード
					//Language
					if (Lid != "EN" && Lid != "JP") Lang = "EN"; else Lang = Lid;
					//TmrType
					if (Tmt != "Preset" && Tmt != "Test" && Tmt != "Manual") {
						// Loading also switches the UI to the language stored in the file, English
						// if it is unknown. An unknown type is inferred from the labels: default
						// names make it Preset, anything else Manual.
						if (LPl != PR_SessionLabel[Lang] || LDl != QA_SessionLabel[Lang]) HappyoType = "Manual";
						else HappyoType = "Preset";
					} else {
						HappyoType = Tmt;
					}
					Tchime = TimeSpan.FromMinutes(ft1);
					Tpresent = TimeSpan.FromMinutes(ft2);
					Tdiscuss = TimeSpan.FromMinutes(ft3);
					// A single RingBell flag is stored, so all three chimes come back on or off
					// together.
					RingBell = f1;
					RingBell1 = f1;
					RingBell2 = f1;
					RingBell3 = f1;
					CntExTime = f2;
					CntDown = f3;
					//Labels
					Str.Lbl[0] = LPl;
					Str.Lbl[1] = LDl;
					// The file name becomes the title in both languages.
					HappyoTitle["JP"] = System.IO.Path.GetFileNameWithoutExtension(FN);
					HappyoTitle["EN"] = System.IO.Path.GetFileNameWithoutExtension(FN);
					SetLanguage();
					#endregion 
				} catch (Exception) {
					if (Lang == "JP")   MessageBox.Show("当該タイマーは不正な設定値を含んでいるため無効です.", "形式不一致", MessageBoxButton.OK, MessageBoxImage.Warning);
					else                MessageBox.Show("The timer you've selected" + Environment.NewLine + "doesn't support this app's format.", "Loading error", MessageBoxButton.OK, MessageBoxImage.Warning);
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Checks that all three minute values are non-negative, that the first chime is not after
		/// the second, and that presentation plus discussion is under 1440 minutes; the first
		/// failed check throws into the local catch, which maps its message to a warning and
		/// returns false. Example: 10, 12, 5 passes; 10, 8, 5 fails the order check.
		/// </summary>
		private bool CheckTimeFormat( double time1, double time2, double time3 ) {
			string msg = string.Empty;
			string cap = string.Empty;
			try {
				if (time1 < 0)  throw new Exception("t1Negative");
				if (time2 < 0)  throw new Exception("t2Negative");
				if (time3 < 0)  throw new Exception("t3Negative");
				if (time1 > time2)  throw new Exception("T1>T2");
				if (time2 + time3 >= 1440)  throw new Exception("T>24H");
			} catch ( Exception oe ) {
				if (oe.Message == "t1Negative") {
					msg = (Lang == "JP") ? "予告時間（１鈴）が負になっているため無効です." : "Negative time is set for the first bell.";
					cap = (Lang == "JP") ? "符号エラー" : "Negative Error";
				}
				if (oe.Message == "t2Negative") {
					msg = (Lang == "JP") ? "発表時間（２鈴）が負になっているため無効です." : "Negative time is set for the second bell.";
					cap = (Lang == "JP") ? "符号エラー" : "Negative Error";
				}
				if (oe.Message == "t3Negative") {
					msg = (Lang == "JP") ? "質疑応答時間（３鈴）が負になっているため無効です." : "Negative time is set for the third bell.";
					cap = (Lang == "JP") ? "符号エラー" : "Negative Error";
				} else if (oe.Message == "T1>T2") {
					msg = (Lang == "JP") ? "第１鈴の時間が第２鈴より長く設定されているため無効です." : "Time for the first bell is longer than that for the second bell.";
					cap = (Lang == "JP") ? "不正な時間設定" : "Set-time Error";
				} else if (oe.Message == "T>24H") {
					msg = (Lang == "JP") ? "当該発表会の設定時間が24時間を超えているため無効です." : "The total set-time is longer than 24 hours.";
					cap = (Lang == "JP") ? "不正な時間設定" : "Set-time Error";
				}
				MessageBox.Show(msg, cap, MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Writes the current timer as UTF-16 text: a version comment line and 10 key=value lines
		/// that CanLoadData reads back. Numbers use the current culture's formatting, as
		/// CanLoadData does when parsing. Only the master RingBell flag is stored, not the three
		/// single-chime flags.
		/// </summary>
		private void SaveTimerToFile(string DataFile) {
			using (StreamWriter sw = new StreamWriter(DataFile, false, Encoding.Unicode)) {
				try {
					sw.WriteLine("#Dataset for " + DalvoLio.Properties.Resources.Version);
					sw.WriteLine("Lang=" + Lang);
					sw.WriteLine("TmrType=" + HappyoType);
					sw.WriteLine("BelTime=" + Tchime.TotalMinutes.ToString());
					sw.WriteLine("PrTime=" + Tpresent.TotalMinutes.ToString());
					sw.WriteLine("QATime=" + Tdiscuss.TotalMinutes.ToString());
					sw.WriteLine("PrLabel=" + Str.Lbl[0]);
					sw.WriteLine("QALabel=" + Str.Lbl[1]);
					sw.WriteLine("RingBell=" + RingBell.ToString());
					sw.WriteLine("CntExTime=" + CntExTime.ToString());
					sw.WriteLine("CntDown=" + CntDown.ToString());
				} catch (Exception) {
					if (Lang == "JP") {
						MessageBox.Show("タイマーの保存過程中に予期せぬエラーが発生しました.", "書き込みエラー", MessageBoxButton.OK, MessageBoxImage.Warning);
					} else {
						MessageBox.Show("Error has occured during storing data.", "Caution", MessageBoxButton.OK, MessageBoxImage.Warning);
					}
					return;
				}
			}
		}
	}
}
