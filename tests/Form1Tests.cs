/*
 * These xUnit tests drive the main window Form1 through its own controls, while a WinForms timer
 * answers every other form that opens. Each test picks an output format and encode mode and clicks
 * the load button. The timer tick then types a test video into the open-file dialog, runs the
 * test's handler on the ACM codec dialog, and copies the message box text into m_strMessage, which
 * Extract waits for. ffmpeg generates the videos once into a temp folder. Each result is read back
 * from Documents as ExtractedAudio plus the extension, then checked by its first bytes or with
 * ffprobe.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace VideoClipAudioExtractor.Tests {
    /// <summary>
    /// Drives Form1 as a user would: the tests pick formats in its lists and click its buttons, and a
    /// timer answers the file dialog, the ACM codec dialog and the message boxes that it opens.
    /// </summary>
    public class Form1Tests : IDisposable {
        /// <summary>
        /// Generated videos are kept here across tests, because Video only runs ffmpeg when the
        /// file is missing.
        /// </summary>
        private static readonly string m_strVideos = Path.Combine(Path.GetTempPath(), "VideoClipAudioExtractor.Tests");
        /// <summary>
        /// The expected success message shows that Form1 saves ExtractedAudio.* in this folder, so
        /// Output reads results from here.
        /// </summary>
        private static readonly string m_strDocuments = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        private readonly Form1 m_form = new Form1();
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so it still fires inside a modal dialog's
        /// message loop or while Wait pumps events. Without that, no dialog could be answered.
        /// </summary>
        private readonly System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// When this is null, the next open-file dialog is cancelled; otherwise the path is typed
        /// into it.
        /// </summary>
        private string m_strVideo;
        /// <summary>
        /// Start resets this to null so that Extract can tell when a new message box has been read.
        /// </summary>
        private string m_strMessage;
        private Action<Form> m_ACMDialog;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets a fresh Form1 and timer.
        /// DoEvents lets the shown window process its pending messages before controls are read.
        /// </summary>
        public Form1Tests() {
            Directory.CreateDirectory(m_strVideos);
            m_timer.Interval = 50;
            m_timer.Tick += AnswerDialogs;
            m_timer.Start();
            m_form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// The timer is disposed first so that no tick can run against a disposed form.
        /// </summary>
        public void Dispose() {
            m_timer.Dispose();
            m_form.Dispose();
        }

        [Fact]
        public void StartOpensTheWindowWithWavSelected() {
            ComboBox    formats = Find<ComboBox>("comboBoxOutputFormats");
            ComboBox    modes = Find<ComboBox>("comboBoxEncodeModes");
            var         wav = Find<AudioSoundRecorder.AudioSoundRecorder>("audioSoundRecorder1").EncodeFormats.WAV;

            Assert.Equal("Extract and resample the audio track from a video clip", m_form.Text);
            Assert.Equal(1, m_form.Icon.Width);
            // This checks horizontal centring within 2 pixels: a working area of 1920 and a width
            // of 400 centre at Left 760, and 2*760+400-1920 = 0.
            Assert.InRange(m_form.Left * 2 + m_form.Width - Screen.PrimaryScreen.WorkingArea.Width, -2, 2);
            Assert.Equal(18, formats.Items.Count);
            Assert.Equal("Microsoft WAV (WAV)", formats.SelectedItem);
            Assert.Equal(wav.GetEncodeModesCount(), modes.Items.Count);
            Assert.Equal(wav.GetEncodeModeDesc(0), modes.SelectedItem);
        }

        [Fact]
        public void ChoosingAFormatRebuildsTheEncodeModes() {
            ComboBox    modes = Find<ComboBox>("comboBoxEncodeModes");

            Find<ComboBox>("comboBoxOutputFormats").SelectedIndex = 1;
            Assert.Equal(new object[] { "Preset", "Average bitrate (ABR)", "Constant bitrate (CBR)", "Custom command line string" }, modes.Items.Cast<object>());
            Assert.Equal(0, modes.SelectedIndex);
            Find<ComboBox>("comboBoxOutputFormats").SelectedIndex = 17;
            Assert.False(modes.Visible);
            Assert.False(Find<Label>("labelEncodeMode").Visible);
        }

        [Fact]
        public void ExtractionWritesTheTrackAndShowsProgress() {
            string      strProgress = "";
            byte[]      Wav;

            // Each label change is appended with a semicolon, so the regex finds an intermediate
            // percentage between 1% and 99%.
            Find<Label>("labelExtracting").TextChanged += (sender, e) => strProgress += ((Label)sender).Text + ";";
            Assert.Equal("Audio track extracted and saved inside\r\n" + m_strDocuments + "\\ExtractedAudio.wav", Extract(0, 0, Video("tone.avi")));
            Wav = File.ReadAllBytes(Output(".wav"));
            Assert.Equal("RIFF", Encoding.ASCII.GetString(Wav, 0, 4));
            // In a canonical RIFF WAVE header, offset 22 holds the channel count and offset 24 the
            // sample rate.
            Assert.Equal(2, BitConverter.ToInt16(Wav, 22));
            Assert.Equal(44100, BitConverter.ToInt32(Wav, 24));
            // 2 s × 44100 frames × 4 bytes (two 16-bit channels) gives 352800 bytes, and up to 10%
            // more is allowed for the header.
            Assert.InRange(Wav.Length, 2 * 44100 * 4, 2.2 * 44100 * 4);
            Assert.Matches("Extracting audio track: [1-9][0-9]?%", strProgress);
            Assert.False(Find<ProgressBar>("progressBar1").Visible);
        }

        [Fact]
        public void CancellingTheFileDialogChangesNothing() {
            bool    bACMDialog = false;

            // The file is deleted first, so the final Exists check proves this test wrote nothing.
            File.Delete(Output(".wav"));
            m_ACMDialog = dialog => { bACMDialog = true; dialog.Close(); };
            Find<ComboBox>("comboBoxOutputFormats").SelectedIndex = 17;
            m_strVideo = null;
            Find<Button>("buttonLoadVideo").PerformClick();
            // The predicate never holds, so this just pumps messages for 500 ms to give any dialog
            // or message box time to appear.
            Wait(() => false, 500);
            Assert.Null(m_strMessage);
            Assert.False(bACMDialog);
            Assert.False(File.Exists(Output(".wav")));
        }

        [Fact]
        public void EveryFormatAndModeWritesItsFileFormat() {
            // Format list position, extension, and what the file starts with (RAW has no header)
            string[]    Formats = { "0.wav:RIFF", "1.mp3:\xFF", "2.wma:\x30\x26\xB2\x75", "3.ogg:OggS", "4.aac:\xFF", "5.aiff:FORM", "6.au:.snd",
                                    "7.paf: paf", "8.svx:FORM", "9.wav:NIST_1A", "10.voc:Creative Voice File", "11.sf:\x64\xA3", "12.w64:riff",
                                    "13.pvf:PVF1", "14.caf:caff", "15.raw:", "16.flac:fLaC" };
            ComboBox    modes = Find<ComboBox>("comboBoxEncodeModes");
            string      strHead;

            // Each entry splits on '.' and ':' into index, extension and header, so
            // "9.wav:NIST_1A" becomes 9, wav and NIST_1A. "15.raw:" gives an empty header, and
            // every string starts with that.
            foreach (string strFormat in Formats) {
                string[] Parts = strFormat.Split('.', ':');
                Find<ComboBox>("comboBoxOutputFormats").SelectedIndex = int.Parse(Parts[0]);
                for (int nMode = 0; nMode < modes.Items.Count; nMode++) {
                    Assert.StartsWith("Audio track extracted", Extract(int.Parse(Parts[0]), nMode, Video("tone.avi")));
                    // Code page 28591 maps each byte to the char of the same value, so headers
                    // such as "\xFF" compare byte for byte.
                    strHead = Encoding.GetEncoding(28591).GetString(File.ReadAllBytes(Output("." + Parts[1])).Take(32).ToArray());
                    Assert.True(strHead.StartsWith(Parts[2]), strFormat + " " + modes.Items[nMode]);
                }
            }
        }

        [Fact]
        public void NistIsWrittenUnderTheWavExtension() {
            // With format 9 and mode 4, the file keeps the .wav extension, yet ffprobe must see a
            // NIST SPHERE container holding mu-law samples.
            Extract(9, 4, Video("tone.avi"));
            Assert.Equal("pcm_mulaw nistsphere", Probe(Output(".wav"), "stream=codec_name:format=format_name"));
        }

        [Fact]
        public void Mp3CustomStringIsLameCommandLine() {
            Extract(1, 3, Video("tone.avi"));
            // Mode 3 is "Custom command line string", and the resulting MP3 must report a bit rate
            // of 160000.
            Assert.Equal("160000", Probe(Output(".mp3"), "stream=bit_rate"));
        }

        [Fact]
        public void AcmWritesTheChosenCodecAndFormatAndRemembersThem() {
            int[]   Seeded = null;

            m_ACMDialog = dialog => {
                ComboBox codecs = (ComboBox)dialog.Controls.Find("comboBoxCodecs", true)[0];
                ComboBox formats = (ComboBox)dialog.Controls.Find("comboBoxFormats", true)[0];
                Seeded = new int[] { codecs.SelectedIndex, formats.SelectedIndex };
                codecs.SelectedItem = "CCITT u-Law";
                formats.SelectedItem = "8,000 Hz, 8 bit, Stereo";
                dialog.AcceptButton.PerformClick();
            };
            // Mode -1 leaves the encode-mode list untouched, since format 17 hides it.
            Extract(17, -1, Video("tone.avi"));
            Assert.Equal(new int[] { 0, 0 }, Seeded);
            Assert.Equal("pcm_mulaw 8000 2", Probe(Output(".wav"), "stream=codec_name,sample_rate,channels"));
            Extract(17, -1, Video("tone.avi"));
            // The second dialog opens on the choices made in the first run, indexes 4 and 1, so
            // the selection persists within the same Form1.
            Assert.Equal(new int[] { 4, 1 }, Seeded);
        }

        [Fact]
        public void AbortStopsTheExtractionAndALaterFailureIsNoAbort() {
            File.Delete(Output(".ogg"));
            // Start returns without waiting, so the test can act while the 20-minute video is
            // still being processed.
            Start(3, 0, Video("long.mkv"));
            Wait(() => Find<ProgressBar>("progressBar1").Value > 0, 60000);
            // A second start during the run must be refused. Extract resets m_strMessage before
            // clicking.
            Assert.Equal("Cannot start audio extraction due to the following error SndErr_AlreadyRunning", Extract(3, 0, Video("tone.avi")));
            // This clears the refusal message so that the wait below ends only on the abort
            // message.
            m_strMessage = null;
            Find<Button>("buttonAbort").PerformClick();
            Wait(() => m_strMessage != null, 60000);
            Assert.Equal("Audio track extraction aborted by the user", m_strMessage);
            // A value between 1 and 90 shows that the run stopped partway through.
            Assert.InRange(Find<ProgressBar>("progressBar1").Value, 1, 90);
            Assert.False(File.Exists(Output(".ogg")));
            // The silent video has no audio track, so this must fail with that error rather than
            // report another abort.
            Assert.Equal("Audio track extraction failed due to error SndErr_NoAudioTrack", Extract(3, 0, Video("silent.avi")));
        }

        [Fact]
        public void UnreadableVideoFailsAndTheWindowStaysUsable() {
            File.WriteAllText(Path.Combine(m_strVideos, "text.avi"), "not a video");
            Assert.Equal("Audio track extraction failed due to error SndErr_CannotReadVideo", Extract(0, 0, Path.Combine(m_strVideos, "text.avi")));
            Assert.False(Find<Button>("buttonAbort").Visible);
            Assert.StartsWith("Audio track extracted", Extract(0, 0, Video("tone.avi")));
        }

        private T Find<T>(string strName) where T : Control {
            // The search is recursive through child controls. Index 0 throws when no control has
            // that name.
            return (T)m_form.Controls.Find(strName, true)[0];
        }

        private static string Output(string strExtension) {
            return Path.Combine(m_strDocuments, "ExtractedAudio" + strExtension);
        }

        // Chooses the format and mode, clicks the button and answers the file dialog with the video
        private void Start(int nFormat, int nMode, string strVideo) {
            Find<ComboBox>("comboBoxOutputFormats").SelectedIndex = nFormat;
            if (nMode >= 0) Find<ComboBox>("comboBoxEncodeModes").SelectedIndex = nMode;
            m_strVideo = strVideo;
            m_strMessage = null;
            Find<Button>("buttonLoadVideo").PerformClick();
        }

        // Returns the message that the extraction ends in
        private string Extract(int nFormat, int nMode, string strVideo) {
            Start(nFormat, nMode, strVideo);
            // The wait is capped at 60 seconds; if no message appears in time, this returns null.
            Wait(() => m_strMessage != null, 60000);
            return m_strMessage;
        }

        /// <summary>
        /// This polls every 10 ms and pumps messages so that timer ticks and form events keep
        /// running. It returns on success or timeout alike, without saying which.
        /// </summary>
        private static void Wait(Func<bool> Done, int nMilliseconds) {
            Stopwatch   watch = Stopwatch.StartNew();

            while (!Done() && watch.ElapsedMilliseconds < nMilliseconds) {
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        private void AnswerDialogs(object sender, EventArgs e) {
            // The timer is stopped during the tick so that a nested message loop opened by a click
            // here cannot start another tick. It restarts at the end.
            m_timer.Stop();
            // ToArray takes a snapshot, because closing dialogs changes OpenForms while it is
            // being enumerated.
            foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != m_form).ToArray()) {
                if (dialog is FormACMCodecs) m_ACMDialog(dialog);
                else if (dialog.GetType().Name == "MessageBoxForm") {
                    m_strMessage = (string)dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
                    dialog.Controls.OfType<Button>().First().PerformClick();
                }
                else if (m_strVideo == null) dialog.Controls.OfType<Button>().First(b => b.Text == "Cancel").PerformClick();
                else {
                    // Any other form is treated as the open-file dialog: the path goes into its
                    // editable combo box, and then Open is clicked.
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = m_strVideo;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                }
            }
            m_timer.Start();
        }

        // A video made with ffmpeg: a tone of 2 seconds, a tone of 20 minutes, or no audio track
        private static string Video(string strName) {
            string  strPath = Path.Combine(m_strVideos, strName);
            // long.mkv gets a 1200-second tone stored as FLAC; the other videos get a 2-second
            // tone.
            string  strAudio = "-f lavfi -i sine=frequency=440:sample_rate=44100:duration=" + (strName == "long.mkv" ? "1200 -c:a flac" : "2");

            // Each video is 32x32 at 5 fps for 2 seconds, and -ac 2 makes the audio stereo.
            // silent.avi gets no audio input at all.
            if (!File.Exists(strPath)) Run("ffmpeg", "-v error -f lavfi -i color=size=32x32:rate=5:duration=2 " + (strName == "silent.avi" ? "" : strAudio + " -ac 2 ") + "-c:v mpeg4 -y " + strPath);
            return strPath;
        }

        private static string Probe(string strFile, string strEntries) {
            // nw=1:nk=1 prints bare values one per line, and the join turns "pcm_mulaw\n8000\n2\n"
            // into "pcm_mulaw 8000 2".
            return string.Join(" ", Run("ffprobe", "-v error -show_entries " + strEntries + " -of default=nw=1:nk=1 " + strFile).Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        private static string Run(string strProgram, string strArguments) {
            Process process = Process.Start(new ProcessStartInfo(strProgram, strArguments) { UseShellExecute = false, RedirectStandardOutput = true });
            // Standard output is read to the end before WaitForExit, so a full pipe cannot leave
            // the child process blocked.
            string strOutput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return strOutput;
        }
    }
}
