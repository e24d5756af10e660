/*
 * Lets the user pick an output sound format and encode mode, choose a video file, and have the
 * AudioSoundRecorder component extract that file's audio track into a file in the user's documents
 * folder. Form1_Load starts the recording system and fills the format list. Each format selection
 * then runs UpdateEncodeModes, which refills the mode list and stores the output file extension.
 * buttonLoadVideo_Click applies both selections through SetOutputFormatAndEncodeMode, sets
 * resampling, builds the output path and starts extraction. Progress and the result come back as
 * recorder events that drive the label, progress bar and abort button, while m_bAborted lets the
 * Done handler tell a user abort apart from a failure.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AudioSoundRecorder;

namespace VideoClipAudioExtractor {
    /// <summary>
    /// Summary description for Form1.
    /// </summary> 
    public class Form1 : System.Windows.Forms.Form {

		private System.ComponentModel.IContainer components;
        /// <summary>
        /// The recorder component does all the audio work. InitializeComponent creates it and wires
        /// its three extraction events (start, percentage, done) to the handlers below, so the form
        /// only reacts to those events after starting an extraction.
        /// </summary>
        private AudioSoundRecorder.AudioSoundRecorder audioSoundRecorder1;
		private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label labelEncodeMode;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// The position of each item here is cast straight to the current format's encode-mode enum
		/// in SetOutputFormatAndEncodeMode. The code therefore relies on item i, filled from
		/// GetEncodeModeDesc(i), standing for mode value i.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxEncodeModes;
		/// <summary>
		/// The item positions must stay in step with the switch in GetSelectedOutputFormat and with
		/// the order in which Form1_Load adds the items. Inserting an entry in one place but not
		/// the others silently maps the selection to the wrong format.
		/// </summary>
		private System.Windows.Forms.ComboBox comboBoxOutputFormats;
        private Button buttonLoadVideo;
        /// <summary>
        /// Set just before each extraction starts and read again by the Done handler, so the
        /// success message names the file that was written.
        /// </summary>
        private string m_strOutputPathname;
        /// <summary>
        /// Written only by UpdateEncodeModes and appended to the fixed base name in
        /// buttonLoadVideo_Click. WAV, Sphere NIST and ACM all use ".wav", so those three formats
        /// produce the same output path.
        /// </summary>
        private string m_strOutputExtension;
        private Label labelExtracting;
        private ProgressBar progressBar1;
        private Button buttonAbort;
        /// <summary>
        /// Set by the abort button and read and cleared by the Done handler. It lets an aborted run
        /// be reported as a user abort rather than as an error code.
        /// </summary>
        private bool m_bAborted;
        /// <summary>
        /// Together with m_ACMCodecFormat, this holds the codec choice from the ACM dialog between
        /// extractions. Both start at 0, are passed into the dialog as its starting values, and are
        /// read back after it closes.
        /// </summary>
        private short m_ACMCodec;
        private short m_ACMCodecFormat;
        private OpenFileDialog openFileDialog1;

        /// <summary>
        /// ctor.
        /// </summary>
        public Form1() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
        }

        
        /// <summary>
        /// Maps the format list's position to an encoder format. For example, position 16 gives
        /// FLAC and position 17 gives ACM. The default branch also covers -1 (nothing selected) and
        /// any position past 17, and both of those fall back to WAV.
        /// </summary>
        private AudioSoundRecorder.enumEncodingFormats GetSelectedOutputFormat() {
            switch (this.comboBoxOutputFormats.SelectedIndex) {
                default:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV;    // Microsoft WAV (WAV)
                case 0:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV;    // Microsoft WAV (WAV)
                case 1:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_MP3;    // MP3 (MP3)
                case 2:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WMA;    // Windows Media Audio (WMA)
                case 3:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_OGG;    // OGG Vorbis (OGG)
                case 4:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AAC;    // AAC/MP4 (AAC)
                case 5:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AIFF;   // Apple/SGI AIFF (AIF)
                case 6:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AU;     // Sun/NeXT AU (AU)
                case 7:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PAF;    // Ensoniq PARIS (PAF)
                case 8:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_SVX;    // Commodore Amiga IFF/SVX (SVX)
                case 9:                                                                         return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_NIST;   // Sphere NIST (WAV)
                case 10:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_VOC;    // Creative VOC (VOC)
                case 11:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_IRCAM;  // Berkeley/IRCAM/CARL (SF)
                case 12:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_W64;    // Sonic Foundry's 64 bit RIFF/WAV (W64)
                case 13:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PVF;    // PVF (PVF)
                case 14:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_CAF;    // CAF (CAF)
                case 15:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_RAW;    // RAW/VOX (RAW)
                case 16:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_FLAC;   // FLAC (FLAC)
                case 17:                                                                        return AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_ACM;    // ACM Codec (WAV)
            }
        }

        /// <summary>
        /// Rebuilds the encode-mode list for the selected format and records the file extension.
        /// The format is read through GetSelectedOutputFormat, so both methods always agree. Every
        /// branch except ACM must yield at least one mode, because setting SelectedIndex to 0 on an
        /// empty list throws ArgumentOutOfRangeException.
        /// </summary>
        private void UpdateEncodeModes() {
            short                                       i;
            AudioSoundRecorder.enumEncodingFormats      OutputFormat;

            OutputFormat = GetSelectedOutputFormat();
            // SetOutputFormatAndEncodeMode repeats this assignment before each extraction, so the
            // value in force at extraction time comes from there.
            this.audioSoundRecorder1.EncodeFormats.ForRecording = OutputFormat;

            // The list is cleared and shown again on every call because the ACM branch hides it.
            // Without this, switching from ACM to another format would leave the mode controls
            // hidden, and old mode entries would pile up.
            this.comboBoxEncodeModes.Items.Clear();
            this.comboBoxEncodeModes.Visible = true;
            this.labelEncodeMode.Visible = true;
            switch (OutputFormat) {
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV:
                    // This pattern repeats in each branch: ask the format for its mode count, then
                    // add each description in index order. For example, if a format reports 3
                    // modes, descriptions 0, 1 and 2 become items 0, 1 and 2.
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.WAV.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.WAV.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".wav";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_MP3:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.MP3.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.MP3.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".mp3";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WMA:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.WMA.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.WMA.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".wma";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_OGG:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.OGG.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.OGG.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".ogg";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AAC:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.AAC.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.AAC.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".aac";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AIFF:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.AIFF.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.AIFF.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".aiff";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AU:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.AU.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.AU.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".au";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PAF:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.PAF.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.PAF.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".paf";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_SVX:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.SVX.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.SVX.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".svx";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_NIST:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.NIST.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.NIST.GetEncodeModeDesc(i));
                    // NIST writes with the same ".wav" extension as plain WAV.
                    m_strOutputExtension = ".wav";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_VOC:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.VOC.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.VOC.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".voc";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_IRCAM:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.IRCAM.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.IRCAM.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".sf";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_W64:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.W64.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.W64.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".w64";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PVF:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.PVF.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.PVF.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".pvf";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_CAF:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.CAF.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.CAF.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".caf";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_RAW:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.RAW.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.RAW.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".raw";
                    break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_FLAC:
                    for (i = 0; i < this.audioSoundRecorder1.EncodeFormats.FLAC.GetEncodeModesCount(); i++) this.comboBoxEncodeModes.Items.Add(this.audioSoundRecorder1.EncodeFormats.FLAC.GetEncodeModeDesc(i));
                    m_strOutputExtension = ".flac";
                    break;
                // ACM has no mode list, because its codec is picked in a dialog when extraction
                // starts. The early return skips the SelectedIndex assignment below, which would
                // throw on the empty list just cleared.
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_ACM:
                    m_strOutputExtension = ".wav";
                    this.comboBoxEncodeModes.Visible = false;
                    this.labelEncodeMode.Visible = false;
                    return;
            }

            // Preselects the first mode so that SetOutputFormatAndEncodeMode never reads an index
            // of -1 and casts it to an encode mode.
            this.comboBoxEncodeModes.SelectedIndex = 0;
        }

        /// <summary>
        /// Runs just before extraction and pushes the current user choices into the recorder's
        /// encoder settings. Every branch except ACM casts the mode list index to that format's
        /// enum. ACM instead opens a modal codec dialog.
        /// </summary>
        private void SetOutputFormatAndEncodeMode() {
            AudioSoundRecorder.enumEncodingFormats  OutputFormat;
            FormACMCodecs                           ACMCodecs;

            OutputFormat = GetSelectedOutputFormat();
            this.audioSoundRecorder1.EncodeFormats.ForRecording = OutputFormat;

            switch (OutputFormat) {
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV:  this.audioSoundRecorder1.EncodeFormats.WAV.EncodeMode = (AudioSoundRecorder.enumWavEncodeModes)this.comboBoxEncodeModes.SelectedIndex;   break;
                // All MP3 settings are assigned whatever mode was picked. The preset is none, the
                // average bitrate is 128 * 1000 = 128000, and the constant bitrate comes from the
                // library helper.
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_MP3:  this.audioSoundRecorder1.EncodeFormats.MP3.EncodeMode = (AudioSoundRecorder.enumMp3EncodeModes)this.comboBoxEncodeModes.SelectedIndex;
                                                                            this.audioSoundRecorder1.EncodeFormats.MP3.Preset = AudioSoundRecorder.enumMp3EncodePresets.ENCODE_MP3_NONE;        // NONE, PRESET_MEDIUM, PRESET_STANDARD, etc.
                                                                            this.audioSoundRecorder1.EncodeFormats.MP3.ABR = 128 * 1000;                                                        // Average bitrate  (-b ) (64_000, 96_000, 128_000, etc)
                                                                            // 44100 matches the resample frequency that
                                                                            // buttonLoadVideo_Click sets right after this method
                                                                            // returns.
                                                                            this.audioSoundRecorder1.EncodeFormats.MP3.CBR = this.audioSoundRecorder1.EncodeFormats.MP3.GetLameEncodingBitrateEx(
                                                                                                                                                        44100, 
                                                                                                                                                        4);
                                                                            this.audioSoundRecorder1.EncodeFormats.MP3.CustomString = "-b 160 --cbr";                                                                             // "-b 160 --cbr"
                                                                            break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WMA:  this.audioSoundRecorder1.EncodeFormats.WMA.EncodeMode = (AudioSoundRecorder.enumWmaEncodeModes)this.comboBoxEncodeModes.SelectedIndex;
                                                                            // The quality and constant bitrate are both derived
                                                                            // for 44100 Hz and 2 channels, the same figures used
                                                                            // for resampling. The CBR lookup also takes the
                                                                            // chosen WMA mode.
                                                                            this.audioSoundRecorder1.EncodeFormats.WMA.Quality = this.audioSoundRecorder1.EncodeFormats.WMA.GetEncodingVBRQualityEx( 
                                                                                                                                                        44100, 
                                                                                                                                                        2, 
                                                                                                                                                        0);
                                                                            this.audioSoundRecorder1.EncodeFormats.WMA.CBR = this.audioSoundRecorder1.EncodeFormats.WMA.GetEncodingCBR(
                                                                                                                                                        44100, 
                                                                                                                                                        2, 
                                                                                                                                                        (AudioSoundRecorder.enumWmaEncodeModes)this.comboBoxEncodeModes.SelectedIndex, 
                                                                                                                                                        0);
                                                                            this.audioSoundRecorder1.EncodeFormats.WMA.Profile = 14;
                                                                            break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_OGG:  this.audioSoundRecorder1.EncodeFormats.OGG.EncodeMode = (AudioSoundRecorder.enumOggEncodeModes)this.comboBoxEncodeModes.SelectedIndex;
                                                                            // Quality, bitrate and custom string are all set
                                                                            // regardless of which OGG mode was chosen.
                                                                            this.audioSoundRecorder1.EncodeFormats.OGG.Quality = 5.0F;                                                                          // Use command line "-q 5" or "-b 96" which produce approximately Bitrate Specification between 128000-160000
                                                                            this.audioSoundRecorder1.EncodeFormats.OGG.Bitrate = 128000;                                                                        // Compressed bitrate(64, 96, 128, 187, 224, 256 kbps)
                                                                            this.audioSoundRecorder1.EncodeFormats.OGG.CustomString = "-b 96";                                                                  // -b 96
                                                                            break;
                // As with OGG, the AAC quality and custom string are set alongside the chosen
                // mode.
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AAC:  this.audioSoundRecorder1.EncodeFormats.AAC.EncodeMode = (AudioSoundRecorder.enumAacEncodeModes)this.comboBoxEncodeModes.SelectedIndex;
                                                                            this.audioSoundRecorder1.EncodeFormats.AAC.Quality = 100f;                                                                          // AAC Quality
                                                                            this.audioSoundRecorder1.EncodeFormats.AAC.CustomString = "-b 96";                                                                  // -b 96
                                                                            break;   
                // The remaining formats take only the encode mode and no extra parameters.
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AIFF: this.audioSoundRecorder1.EncodeFormats.AIFF.EncodeMode = (AudioSoundRecorder.enumAIFFEncodeModes)this.comboBoxEncodeModes.SelectedIndex;       break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_AU:   this.audioSoundRecorder1.EncodeFormats.AU.EncodeMode = (AudioSoundRecorder.enumAUEncodeModes)this.comboBoxEncodeModes.SelectedIndex;             break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PAF:  this.audioSoundRecorder1.EncodeFormats.PAF.EncodeMode = (AudioSoundRecorder.enumPAFEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_SVX:  this.audioSoundRecorder1.EncodeFormats.SVX.EncodeMode = (AudioSoundRecorder.enumSVXEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_NIST: this.audioSoundRecorder1.EncodeFormats.NIST.EncodeMode = (AudioSoundRecorder.enumNISTEncodeModes)this.comboBoxEncodeModes.SelectedIndex;         break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_VOC:  this.audioSoundRecorder1.EncodeFormats.VOC.EncodeMode = (AudioSoundRecorder.enumVOCEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_IRCAM:this.audioSoundRecorder1.EncodeFormats.IRCAM.EncodeMode = (AudioSoundRecorder.enumIRCAMEncodeModes)this.comboBoxEncodeModes.SelectedIndex;       break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_W64:  this.audioSoundRecorder1.EncodeFormats.W64.EncodeMode = (AudioSoundRecorder.enumW64EncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_PVF:  this.audioSoundRecorder1.EncodeFormats.PVF.EncodeMode = (AudioSoundRecorder.enumPVFEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_CAF:  this.audioSoundRecorder1.EncodeFormats.CAF.EncodeMode = (AudioSoundRecorder.enumCAFEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_RAW:  this.audioSoundRecorder1.EncodeFormats.RAW.EncodeMode = (AudioSoundRecorder.enumRAWEncodeModes)this.comboBoxEncodeModes.SelectedIndex;           break;
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_FLAC: this.audioSoundRecorder1.EncodeFormats.FLAC.EncodeMode = (AudioSoundRecorder.enumFLACEncodeModes)this.comboBoxEncodeModes.SelectedIndex;         break;
                // The dialog gets the recorder and the last codec indexes, and its indexes are
                // copied back once ShowDialog returns. The dialog result is not checked, so the
                // values kept are whatever the dialog holds when it closes.
                case AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_ACM:  ACMCodecs = new FormACMCodecs();
                                                                            ACMCodecs.m_recorder = this.audioSoundRecorder1;
                                                                            ACMCodecs.m_ACMCodec = m_ACMCodec;
                                                                            ACMCodecs.m_ACMCodecFormat = m_ACMCodecFormat;
                                                                            ACMCodecs.ShowDialog();
                                                                            m_ACMCodec = ACMCodecs.m_ACMCodec;
                                                                            m_ACMCodecFormat = ACMCodecs.m_ACMCodecFormat;
                                                                            // A dialog shown modally is only hidden when it closes
                                                                            ACMCodecs.Dispose();

                                                                            // For ACM, the exporting format is set to ACM here,
                                                                            // in addition to the recording format set at the top
                                                                            // of the method.
                                                                            this.audioSoundRecorder1.EncodeFormats.ForExporting = AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_ACM;
                                                                            // The codec and codec format come from the dialog's
                                                                            // indexes just stored in the fields, so the next
                                                                            // extraction opens the dialog at the same choice.
                                                                            this.audioSoundRecorder1.EncodeFormats.ACM.EncodeMode = AudioSoundRecorder.enumAcmEncodeModes.ENCODE_MODE_ACM_CODEC_FORMAT;
                                                                            this.audioSoundRecorder1.EncodeFormats.ACM.CodecIndex = m_ACMCodec;
                                                                            this.audioSoundRecorder1.EncodeFormats.ACM.CodecFormatIndex = m_ACMCodecFormat;
                                                                            break;
            }
        }

		/// <summary>
		/// Property event handler. When the form is about to be shown, this method is called.
		/// </summary>
		/// <param name="sender">System caller.</param> 
        /// <param name="e">Event.</param>
		private void Form1_Load(object sender, EventArgs e) {
			//
			// Start the recording engine
			//
			this.audioSoundRecorder1.InitRecordingSystem();

            // Fill in the list box with supported sound formats
            this.comboBoxOutputFormats.Items.Add("Microsoft WAV (WAV)");
            // Each item's position is the index GetSelectedOutputFormat switches on. MP3 is 1,
            // Sphere NIST is 9, FLAC is 16 and ACM is 17, so any new entry must be added in
            // matching order in both places.
            this.comboBoxOutputFormats.Items.Add("MP3 (MP3)");
            this.comboBoxOutputFormats.Items.Add("Windows Media Audio (WMA)");
            this.comboBoxOutputFormats.Items.Add("OGG Vorbis (OGG)");
            this.comboBoxOutputFormats.Items.Add("AAC/MP4 (AAC)");
            this.comboBoxOutputFormats.Items.Add("Apple/SGI AIFF (AIF)");
            this.comboBoxOutputFormats.Items.Add("Sun/NeXT AU (AU)");
            this.comboBoxOutputFormats.Items.Add("Ensoniq PARIS (PAF)");
            this.comboBoxOutputFormats.Items.Add("Commodore Amiga IFF/SVX (SVX)");
            this.comboBoxOutputFormats.Items.Add("Sphere NIST (WAV)");
            this.comboBoxOutputFormats.Items.Add("Creative VOC (VOC)");
            this.comboBoxOutputFormats.Items.Add("Berkeley/IRCAM/CARL (SF)");
            this.comboBoxOutputFormats.Items.Add("Sonic Foundry's 64 bit RIFF/WAV (W64)");
            this.comboBoxOutputFormats.Items.Add("Portable Voice Format (PVF)");
            this.comboBoxOutputFormats.Items.Add("Core Audio File (CAF)");
            this.comboBoxOutputFormats.Items.Add("Raw file (RAW/VOX)");
            this.comboBoxOutputFormats.Items.Add("FLAC (FLAC)");
            this.comboBoxOutputFormats.Items.Add("ACM Codec (WAV)");
            // Moving from no selection to 0 raises SelectedIndexChanged, which is already wired in
            // InitializeComponent, so UpdateEncodeModes runs from the handler.
            this.comboBoxOutputFormats.SelectedIndex = 0;
            // This second call is harmless because UpdateEncodeModes clears the mode list first,
            // leaving a single copy of the modes.
            this.UpdateEncodeModes();
        }

        /// <summary>
        /// Keeps the mode list and output extension in step with the chosen format.
        /// </summary>
        private void comboBoxOutputFormats_SelectedIndexChanged(object sender, EventArgs e) {
            this.UpdateEncodeModes();
        }

        /// <summary>
        /// Resets the progress display at the start of each run, so a previous extraction's last
        /// percentage is not shown.
        /// </summary>
        private void audioSoundRecorder1_AudioExtractFromVideoStart(object sender, EventArgs e) {
            this.labelExtracting.Text = "Extracting audio track: 0%";
            this.labelExtracting.Visible = true;
            this.progressBar1.Value = 0;
            this.progressBar1.Visible = true;
            this.buttonAbort.Text = "Abort audio extraction";
            this.buttonAbort.Visible = true;
        }

        /// <summary>
        /// The progress bar keeps its default 0 to 100 range, so the percentage is used as-is. For
        /// example, 37 shows "Extracting audio track: 37%" with the bar at 37. A value outside 0 to
        /// 100 would make the ProgressBar throw.
        /// </summary>
        private void audioSoundRecorder1_AudioExtractFromVideoPerc(object sender, AudioSoundRecorder.AudioExtractFromVideoPercEventArgs e) {
            this.labelExtracting.Text = "Extracting audio track: " + e.nPercentage + "%";
            this.progressBar1.Value = e.nPercentage;
        }

        /// <summary>
        /// Hides the progress controls and reports the outcome. A non-success result counts as a
        /// user abort only when m_bAborted is set. The flag is then cleared so that a later failure
        /// is reported with its error code.
        /// </summary>
        private void audioSoundRecorder1_AudioExtractFromVideoDone(object sender, AudioSoundRecorder.AudioExtractFromVideoDoneEventArgs e) {
            this.labelExtracting.Visible = false;
            this.progressBar1.Visible = false;
            this.buttonAbort.Visible = false;
            if (e.nResult == AudioSoundRecorder.enumErrorCodes.SndErr_NoError) MessageBox.Show("Audio track extracted and saved inside\r\n" + m_strOutputPathname);
            else {
                if (m_bAborted) {
                    MessageBox.Show("Audio track extraction aborted by the user");
                    m_bAborted = false;
                }
                else MessageBox.Show("Audio track extraction failed due to error " + e.nResult);
            }
        }

        /// <summary>
        /// The flag is set before the abort call, so it is already true whenever the Done event
        /// reports the result of this abort.
        /// </summary>
        private void buttonAbort_Click(object sender, EventArgs e) {
            m_bAborted = true;
            this.audioSoundRecorder1.ExtractAudioAbort();
        }

        /// <summary>
        /// Starts one extraction. It configures the encoder from the current selections, resamples
        /// to 44100 Hz stereo, and writes to a fixed file name in the documents folder. The return
        /// code covers only the start; completion and errors during the run arrive through the Done
        /// event.
        /// </summary>
        private void buttonLoadVideo_Click(object sender, EventArgs e) {
            AudioSoundRecorder.enumErrorCodes SndResult;

            this.openFileDialog1.Filter = "Some video formats (*.avi;*.mpg;*.mpeg;*.wmv;*.asx;*.asf;*.mp4;*.vob;*.flv)|*.avi;*.mpg;*.mpeg;*.wmv;*.asx;*.asf;*.mp4;*.vob;*.flv|" + 
                                          "All files (*.*)|*.*";
            // If the dialog is cancelled, nothing is configured, and for ACM the codec dialog is
            // never shown.
            if (this.openFileDialog1.ShowDialog() != DialogResult.OK) return;

            // Encoder settings are applied only after a video is chosen, so the ACM codec dialog
            // appears after file selection.
            this.SetOutputFormatAndEncodeMode();
            // The track is resampled to the custom frequency and channels, the figures that the
            // encoders' bitrates and quality were worked out for.
            this.audioSoundRecorder1.EncodeFormats.ResampleMode = AudioSoundRecorder.enumResampleModes.RESAMPLE_MODE_CUSTOM_FREQ_CUSTOM_CHANS;
            this.audioSoundRecorder1.EncodeFormats.ResampleCustomFrequency = 44100;
            this.audioSoundRecorder1.EncodeFormats.ResampleCustomChannels = 2;
            // Each extraction with the same extension reuses one path. For example, MP3 gives the
            // documents folder plus "\ExtractedAudio.mp3".
            m_strOutputPathname = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ExtractedAudio" + m_strOutputExtension;
            // The output path comes first and the source video second.
            SndResult = this.audioSoundRecorder1.ExtractAudioFromVideoFile(m_strOutputPathname, this.openFileDialog1.FileName);
            // Only failures to start are reported here; the Done handler reports the rest.
            if (SndResult != AudioSoundRecorder.enumErrorCodes.SndErr_NoError) MessageBox.Show("Cannot start audio extraction due to the following error " + SndResult);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            // Contained components are disposed only on an explicit dispose, while the base class
            // is called in both cases.
            if (disposing) {
                if (components != null) {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This method is called from the constructor to initialize the components of the window.
        /// </summary>
		private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.audioSoundRecorder1 = new AudioSoundRecorder.AudioSoundRecorder();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.labelEncodeMode = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.comboBoxEncodeModes = new System.Windows.Forms.ComboBox();
            this.comboBoxOutputFormats = new System.Windows.Forms.ComboBox();
            this.buttonLoadVideo = new System.Windows.Forms.Button();
            this.labelExtracting = new System.Windows.Forms.Label();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.buttonAbort = new System.Windows.Forms.Button();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // audioSoundRecorder1
            // 
            this.audioSoundRecorder1.EncodeAacCustomString = null;
            this.audioSoundRecorder1.EncodeAacMode = AudioSoundRecorder.enumAacEncodeModes.ENCODE_MODE_AAC_DISABLE;
            this.audioSoundRecorder1.EncodeAacQuality = 0F;
            this.audioSoundRecorder1.EncodeAacWrapInMP4 = false;
            this.audioSoundRecorder1.EncodeFormatForCdRipping = AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV;
            this.audioSoundRecorder1.EncodeFormatForExporting = AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV;
            this.audioSoundRecorder1.EncodeFormatForRecording = AudioSoundRecorder.enumEncodingFormats.ENCODE_TO_WAV;
            this.audioSoundRecorder1.EncodeMp3ABR = 0;
            this.audioSoundRecorder1.EncodeMp3CBR = 0;
            this.audioSoundRecorder1.EncodeMp3CustomString = null;
            this.audioSoundRecorder1.EncodeMp3Downmix = false;
            this.audioSoundRecorder1.EncodeMp3Mode = AudioSoundRecorder.enumMp3EncodeModes.ENCODE_MODE_MP3_DISABLE;
            this.audioSoundRecorder1.EncodeMp3Presets = AudioSoundRecorder.enumMp3EncodePresets.ENCODE_MP3_NONE;
            this.audioSoundRecorder1.EncodeOggBitrate = -1;
            this.audioSoundRecorder1.EncodeOggCustomString = "";
            this.audioSoundRecorder1.EncodeOggDownmix = false;
            this.audioSoundRecorder1.EncodeOggMode = AudioSoundRecorder.enumOggEncodeModes.ENCODE_MODE_OGG_DISABLE;
            this.audioSoundRecorder1.EncodeOggQuality = 3F;
            this.audioSoundRecorder1.EncodeOggResampleFreq = -1;
            this.audioSoundRecorder1.EncodeWmaCBR = -1;
            this.audioSoundRecorder1.EncodeWmaMode = AudioSoundRecorder.enumWmaEncodeModes.ENCODE_MODE_WMA_DISABLE;
            this.audioSoundRecorder1.EncodeWmaVBRQuality = 100;
            this.audioSoundRecorder1.Location = new System.Drawing.Point(407, 283);
            this.audioSoundRecorder1.Name = "audioSoundRecorder1";
            this.audioSoundRecorder1.SilenceThreshold = ((short)(0));
            this.audioSoundRecorder1.Size = new System.Drawing.Size(48, 48);
            this.audioSoundRecorder1.TabIndex = 0;
            this.audioSoundRecorder1.AudioExtractFromVideoStart += new AudioSoundRecorder.AudioSoundRecorder.EventHandler(this.audioSoundRecorder1_AudioExtractFromVideoStart);
            this.audioSoundRecorder1.AudioExtractFromVideoPerc += new AudioSoundRecorder.AudioSoundRecorder.AudioExtractFromVideoPercEventHandler(this.audioSoundRecorder1_AudioExtractFromVideoPerc);
            this.audioSoundRecorder1.AudioExtractFromVideoDone += new AudioSoundRecorder.AudioSoundRecorder.AudioExtractFromVideoDoneEventHandler(this.audioSoundRecorder1_AudioExtractFromVideoDone);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.labelEncodeMode);
            this.groupBox3.Controls.Add(this.label1);
            this.groupBox3.Controls.Add(this.comboBoxEncodeModes);
            this.groupBox3.Controls.Add(this.comboBoxOutputFormats);
            this.groupBox3.Location = new System.Drawing.Point(59, 90);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(355, 120);
            this.groupBox3.TabIndex = 75;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Output format settings";
            // 
            // labelEncodeMode
            // 
            this.labelEncodeMode.Location = new System.Drawing.Point(16, 72);
            this.labelEncodeMode.Name = "labelEncodeMode";
            this.labelEncodeMode.Size = new System.Drawing.Size(184, 16);
            this.labelEncodeMode.TabIndex = 74;
            this.labelEncodeMode.Text = "Encode mode";
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(16, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(136, 16);
            this.label1.TabIndex = 73;
            this.label1.Text = "Sound format";
            // 
            // comboBoxEncodeModes
            // 
            this.comboBoxEncodeModes.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxEncodeModes.Location = new System.Drawing.Point(16, 88);
            this.comboBoxEncodeModes.Name = "comboBoxEncodeModes";
            this.comboBoxEncodeModes.Size = new System.Drawing.Size(333, 21);
            this.comboBoxEncodeModes.TabIndex = 72;
            // 
            // comboBoxOutputFormats
            // 
            this.comboBoxOutputFormats.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxOutputFormats.Location = new System.Drawing.Point(16, 40);
            this.comboBoxOutputFormats.Name = "comboBoxOutputFormats";
            this.comboBoxOutputFormats.Size = new System.Drawing.Size(333, 21);
            this.comboBoxOutputFormats.TabIndex = 71;
            this.comboBoxOutputFormats.SelectedIndexChanged += new System.EventHandler(this.comboBoxOutputFormats_SelectedIndexChanged);
            // 
            // buttonLoadVideo
            // 
            this.buttonLoadVideo.Location = new System.Drawing.Point(140, 26);
            this.buttonLoadVideo.Name = "buttonLoadVideo";
            this.buttonLoadVideo.Size = new System.Drawing.Size(192, 43);
            this.buttonLoadVideo.TabIndex = 76;
            this.buttonLoadVideo.Text = "Choose a video file and start extraction of the audio track...";
            this.buttonLoadVideo.UseVisualStyleBackColor = true;
            this.buttonLoadVideo.Click += new System.EventHandler(this.buttonLoadVideo_Click);
            // 
            // labelExtracting
            // 
            this.labelExtracting.Location = new System.Drawing.Point(137, 223);
            this.labelExtracting.Name = "labelExtracting";
            this.labelExtracting.Size = new System.Drawing.Size(192, 18);
            this.labelExtracting.TabIndex = 77;
            this.labelExtracting.Text = "Extracting audio track: -";
            this.labelExtracting.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.labelExtracting.Visible = false;
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(100, 251);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(264, 20);
            this.progressBar1.TabIndex = 78;
            this.progressBar1.Visible = false;
            // 
            // buttonAbort
            // 
            this.buttonAbort.Location = new System.Drawing.Point(165, 283);
            this.buttonAbort.Name = "buttonAbort";
            this.buttonAbort.Size = new System.Drawing.Size(143, 22);
            this.buttonAbort.TabIndex = 79;
            this.buttonAbort.Text = "Abort audio extraction";
            this.buttonAbort.UseVisualStyleBackColor = true;
            this.buttonAbort.Visible = false;
            this.buttonAbort.Click += new System.EventHandler(this.buttonAbort_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 361);
            this.Controls.Add(this.buttonAbort);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.labelExtracting);
            this.Controls.Add(this.buttonLoadVideo);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.audioSoundRecorder1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Extract and resample the audio track from a video clip";
            this.Load += new System.EventHandler(this.Form1_Load);
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
