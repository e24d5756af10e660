// STAND-IN. The AudioSoundRecorder component is an outside library that can't be had here, so this
// file stands in for it with only the members that VideoClipAudioExtractor calls. The work itself is
// handed to Debian's programs: ffprobe and ffmpeg read and decode the video's audio track; libsndfile
// writes WAV, AIFF, AU, PAF, SVX, NIST, VOC, IRCAM, W64, PVF, CAF, RAW and FLAC; LAME (lame) writes
// MP3, oggenc (vorbis-tools) writes OGG Vorbis, and ffmpeg's own encoders write WMA, AAC and the
// ACM codec WAV files.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace AudioSoundRecorder {
    public enum enumErrorCodes {
        SndErr_NoError = 0,
        SndErr_NotInitialized,
        SndErr_AlreadyRunning,
        SndErr_FileNotFound,
        SndErr_CannotReadVideo,
        SndErr_NoAudioTrack,
        SndErr_EncoderFailed,
        SndErr_Aborted
    }

    public enum enumEncodingFormats {
        ENCODE_TO_WAV, ENCODE_TO_MP3, ENCODE_TO_WMA, ENCODE_TO_OGG, ENCODE_TO_AAC, ENCODE_TO_AIFF, ENCODE_TO_AU, ENCODE_TO_PAF, ENCODE_TO_SVX,
        ENCODE_TO_NIST, ENCODE_TO_VOC, ENCODE_TO_IRCAM, ENCODE_TO_W64, ENCODE_TO_PVF, ENCODE_TO_CAF, ENCODE_TO_RAW, ENCODE_TO_FLAC, ENCODE_TO_ACM
    }

    public enum enumResampleModes { RESAMPLE_MODE_DISABLE, RESAMPLE_MODE_CUSTOM_FREQ_CUSTOM_CHANS }

    // After ENCODE_MP3_PRESET_ come the names of LAME's presets
    public enum enumMp3EncodePresets { ENCODE_MP3_NONE, ENCODE_MP3_PRESET_MEDIUM, ENCODE_MP3_PRESET_STANDARD }

    // Each format's modes are listed from 0 in list order; a member's name ends with the libsndfile
    // sample encoding, or the encoder setting, that the mode uses.
    public enum enumMp3EncodeModes { ENCODE_MODE_MP3_DISABLE = -1, ENCODE_MODE_MP3_PRESET, ENCODE_MODE_MP3_ABR, ENCODE_MODE_MP3_CBR, ENCODE_MODE_MP3_CUSTOM_STRING }
    public enum enumWmaEncodeModes { ENCODE_MODE_WMA_DISABLE = -1, ENCODE_MODE_WMA_CBR }
    public enum enumOggEncodeModes { ENCODE_MODE_OGG_DISABLE = -1, ENCODE_MODE_OGG_QUALITY, ENCODE_MODE_OGG_BITRATE, ENCODE_MODE_OGG_CUSTOM_STRING }
    public enum enumAacEncodeModes { ENCODE_MODE_AAC_DISABLE = -1, ENCODE_MODE_AAC_QUALITY, ENCODE_MODE_AAC_CUSTOM_STRING }
    public enum enumAcmEncodeModes { ENCODE_MODE_ACM_CODEC_FORMAT }
    public enum enumWavEncodeModes { ENCODE_MODE_WAV_PCM_16, ENCODE_MODE_WAV_PCM_U8, ENCODE_MODE_WAV_PCM_24, ENCODE_MODE_WAV_PCM_32, ENCODE_MODE_WAV_FLOAT, ENCODE_MODE_WAV_DOUBLE, ENCODE_MODE_WAV_ULAW, ENCODE_MODE_WAV_ALAW, ENCODE_MODE_WAV_IMA_ADPCM, ENCODE_MODE_WAV_MS_ADPCM }
    public enum enumAIFFEncodeModes { ENCODE_MODE_AIFF_PCM_16, ENCODE_MODE_AIFF_PCM_S8, ENCODE_MODE_AIFF_PCM_24, ENCODE_MODE_AIFF_PCM_32, ENCODE_MODE_AIFF_FLOAT, ENCODE_MODE_AIFF_DOUBLE, ENCODE_MODE_AIFF_ULAW, ENCODE_MODE_AIFF_ALAW, ENCODE_MODE_AIFF_IMA_ADPCM }
    public enum enumAUEncodeModes { ENCODE_MODE_AU_PCM_16, ENCODE_MODE_AU_PCM_S8, ENCODE_MODE_AU_PCM_24, ENCODE_MODE_AU_PCM_32, ENCODE_MODE_AU_FLOAT, ENCODE_MODE_AU_DOUBLE, ENCODE_MODE_AU_ULAW, ENCODE_MODE_AU_ALAW }
    public enum enumPAFEncodeModes { ENCODE_MODE_PAF_PCM_16, ENCODE_MODE_PAF_PCM_S8, ENCODE_MODE_PAF_PCM_24 }
    public enum enumSVXEncodeModes { ENCODE_MODE_SVX_PCM_16, ENCODE_MODE_SVX_PCM_S8 }
    public enum enumNISTEncodeModes { ENCODE_MODE_NIST_PCM_16, ENCODE_MODE_NIST_PCM_S8, ENCODE_MODE_NIST_PCM_24, ENCODE_MODE_NIST_PCM_32, ENCODE_MODE_NIST_ULAW, ENCODE_MODE_NIST_ALAW }
    public enum enumVOCEncodeModes { ENCODE_MODE_VOC_PCM_16, ENCODE_MODE_VOC_PCM_U8, ENCODE_MODE_VOC_ULAW, ENCODE_MODE_VOC_ALAW }
    public enum enumIRCAMEncodeModes { ENCODE_MODE_IRCAM_PCM_16, ENCODE_MODE_IRCAM_PCM_32, ENCODE_MODE_IRCAM_FLOAT, ENCODE_MODE_IRCAM_ULAW, ENCODE_MODE_IRCAM_ALAW }
    public enum enumW64EncodeModes { ENCODE_MODE_W64_PCM_16, ENCODE_MODE_W64_PCM_U8, ENCODE_MODE_W64_PCM_24, ENCODE_MODE_W64_PCM_32, ENCODE_MODE_W64_FLOAT, ENCODE_MODE_W64_DOUBLE, ENCODE_MODE_W64_ULAW, ENCODE_MODE_W64_ALAW, ENCODE_MODE_W64_IMA_ADPCM, ENCODE_MODE_W64_MS_ADPCM }
    public enum enumPVFEncodeModes { ENCODE_MODE_PVF_PCM_16, ENCODE_MODE_PVF_PCM_S8, ENCODE_MODE_PVF_PCM_32 }
    public enum enumCAFEncodeModes { ENCODE_MODE_CAF_PCM_16, ENCODE_MODE_CAF_PCM_S8, ENCODE_MODE_CAF_PCM_24, ENCODE_MODE_CAF_PCM_32, ENCODE_MODE_CAF_FLOAT, ENCODE_MODE_CAF_DOUBLE, ENCODE_MODE_CAF_ULAW, ENCODE_MODE_CAF_ALAW }
    public enum enumRAWEncodeModes { ENCODE_MODE_RAW_PCM_16, ENCODE_MODE_RAW_PCM_S8, ENCODE_MODE_RAW_PCM_U8, ENCODE_MODE_RAW_PCM_24, ENCODE_MODE_RAW_PCM_32, ENCODE_MODE_RAW_FLOAT, ENCODE_MODE_RAW_DOUBLE, ENCODE_MODE_RAW_ULAW, ENCODE_MODE_RAW_ALAW }
    public enum enumFLACEncodeModes { ENCODE_MODE_FLAC_PCM_16, ENCODE_MODE_FLAC_PCM_S8, ENCODE_MODE_FLAC_PCM_24 }

    public class AudioExtractFromVideoPercEventArgs : EventArgs {
        public short nPercentage;
    }

    public class AudioExtractFromVideoDoneEventArgs : EventArgs {
        public enumErrorCodes nResult;
    }

    /// <summary>
    /// How the extraction writes a format: as a libsndfile format, or through an encoder program that
    /// reads raw 16 bit little endian PCM on its standard input.
    /// </summary>
    public abstract class FormatEncoder {
        // libsndfile's format and sample encoding, or 0 where an encoder program writes the file
        internal virtual int SndFileFormat { get { return 0; } }
        // The program and its arguments, separated by the first space; null for libsndfile formats
        internal abstract string GetCommand(string strOutput, int nFrequency, int nChannels);
    }

    /// <summary>
    /// One output format's settings. The encode modes are the members of TMode from 0 on, in order.
    /// </summary>
    public abstract class EncoderSettings<TMode> : FormatEncoder where TMode : struct {
        private static readonly Dictionary<string, string> m_ModeDescs = new Dictionary<string, string> {
            { "PCM_16", "PCM 16 bit" }, { "PCM_S8", "PCM 8 bit signed" }, { "PCM_U8", "PCM 8 bit unsigned" }, { "PCM_24", "PCM 24 bit" },
            { "PCM_32", "PCM 32 bit" }, { "FLOAT", "32 bit float" }, { "DOUBLE", "64 bit float" }, { "ULAW", "u-Law" }, { "ALAW", "A-Law" },
            { "IMA_ADPCM", "IMA ADPCM" }, { "MS_ADPCM", "Microsoft ADPCM" }, { "PRESET", "Preset" }, { "ABR", "Average bitrate (ABR)" },
            { "CBR", "Constant bitrate (CBR)" }, { "QUALITY", "Variable bitrate by quality (VBR)" }, { "BITRATE", "Nominal bitrate" },
            { "CUSTOM_STRING", "Custom command line string" }
        };

        public TMode EncodeMode;

        public short GetEncodeModesCount() {
            short   nCount = 0;

            foreach (int nMode in Enum.GetValues(typeof(TMode))) if (nMode >= 0) nCount++;
            return nCount;
        }

        public string GetEncodeModeDesc(short nMode) {
            return m_ModeDescs[ModeName((TMode)Enum.ToObject(typeof(TMode), nMode))];
        }

        /// <summary>
        /// The part of a mode member's name after ENCODE_MODE_&lt;format&gt;_, such as "PCM_16".
        /// </summary>
        protected static string ModeName(TMode Mode) {
            return Enum.GetName(typeof(TMode), Mode).Split(new char[] { '_' }, 4)[3];
        }
    }

    /// <summary>
    /// A format that libsndfile writes: the mode names the sample encoding.
    /// </summary>
    public class SndFileSettings<TMode> : EncoderSettings<TMode> where TMode : struct {
        // libsndfile's sample encodings (the SF_FORMAT_* subtypes of sndfile.h)
        private static readonly Dictionary<string, int> m_Encodings = new Dictionary<string, int> {
            { "PCM_S8", 0x0001 }, { "PCM_16", 0x0002 }, { "PCM_24", 0x0003 }, { "PCM_32", 0x0004 }, { "PCM_U8", 0x0005 }, { "FLOAT", 0x0006 },
            { "DOUBLE", 0x0007 }, { "ULAW", 0x0010 }, { "ALAW", 0x0011 }, { "IMA_ADPCM", 0x0012 }, { "MS_ADPCM", 0x0013 }
        };
        private readonly int m_nMajorFormat;

        internal SndFileSettings(int nMajorFormat) {
            m_nMajorFormat = nMajorFormat;
        }

        internal override int SndFileFormat { get { return m_nMajorFormat | m_Encodings[ModeName(EncodeMode)]; } }

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            return null;
        }
    }

    public class Mp3Settings : EncoderSettings<enumMp3EncodeModes> {
        // The bitrates in kbps that LAME allows for MPEG-1 (32000 Hz and up), MPEG-2 (16000 to 24000 Hz)
        // and MPEG-2.5 (below 16000 Hz)
        private static readonly int[][] m_LameBitrates = {
            new int[] { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 },
            new int[] { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 },
            new int[] { 8, 16, 24, 32, 40, 48, 56, 64 }
        };

        public enumMp3EncodePresets Preset;
        // Bitrates in bits per second
        public int ABR;
        public int CBR;
        // LAME's own command line options
        public string CustomString;

        /// <summary>
        /// The index-th bitrate, in bits per second, that LAME allows at the given frequency.
        /// </summary>
        public int GetLameEncodingBitrateEx(int nFrequency, short nIndex) {
            return m_LameBitrates[nFrequency >= 32000 ? 0 : nFrequency >= 16000 ? 1 : 2][nIndex] * 1000;
        }

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            string  strMode = "";
            string  strKHz = (nFrequency / 1000.0).ToString(CultureInfo.InvariantCulture);

            switch (EncodeMode) {
                case enumMp3EncodeModes.ENCODE_MODE_MP3_PRESET:        if (Preset != enumMp3EncodePresets.ENCODE_MP3_NONE) strMode = "--preset " + Preset.ToString().Substring(18).ToLower(); break;
                case enumMp3EncodeModes.ENCODE_MODE_MP3_ABR:           strMode = "--abr " + ABR / 1000;    break;
                case enumMp3EncodeModes.ENCODE_MODE_MP3_CBR:           strMode = "--cbr -b " + CBR / 1000; break;
                case enumMp3EncodeModes.ENCODE_MODE_MP3_CUSTOM_STRING: strMode = CustomString;             break;
            }
            // --resample keeps the track's own rate, which LAME would lower for low bitrates
            return "lame --quiet -r --signed --little-endian --bitwidth 16 -s " + strKHz + " --resample " + strKHz +
                   (nChannels == 1 ? " -m m " : " ") + strMode + " - " + AudioSoundRecorder.Quote(strOutput);
        }
    }

    public class WmaSettings : EncoderSettings<enumWmaEncodeModes> {
        // The constant bitrates offered with ffmpeg's wmav2 encoder, highest first
        private static readonly int[] m_CBRs = { 192000, 160000, 128000, 96000, 80000, 64000, 48000, 32000 };

        public int Quality;
        public int CBR;
        public int Profile;

        /// <summary>
        /// ffmpeg's wmav2 encoder has no VBR qualities, so this table is empty and every index gives -1.
        /// </summary>
        public int GetEncodingVBRQualityEx(int nFrequency, short nChannels, short nIndex) {
            return -1;
        }

        /// <summary>
        /// The index-th constant bitrate, in bits per second.
        /// </summary>
        public int GetEncodingCBR(int nFrequency, short nChannels, enumWmaEncodeModes Mode, short nIndex) {
            return m_CBRs[nIndex];
        }

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            return AudioSoundRecorder.FfmpegEncoder(nFrequency, nChannels) + "-c:a wmav2 -b:a " + CBR + " -f asf " + AudioSoundRecorder.Quote(strOutput);
        }
    }

    public class OggSettings : EncoderSettings<enumOggEncodeModes> {
        public float Quality;
        // Bits per second
        public int Bitrate;
        // oggenc's own command line options
        public string CustomString;

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            string  strMode = "";

            switch (EncodeMode) {
                case enumOggEncodeModes.ENCODE_MODE_OGG_QUALITY:       strMode = "-q " + Quality.ToString(CultureInfo.InvariantCulture); break;
                case enumOggEncodeModes.ENCODE_MODE_OGG_BITRATE:       strMode = "-b " + Bitrate / 1000;                                 break;
                case enumOggEncodeModes.ENCODE_MODE_OGG_CUSTOM_STRING: strMode = CustomString;                                           break;
            }
            return "oggenc -Q -r -B 16 -C " + nChannels + " -R " + nFrequency + " " + strMode + " -o " + AudioSoundRecorder.Quote(strOutput) + " -";
        }
    }

    public class AacSettings : EncoderSettings<enumAacEncodeModes> {
        // 10 to 500, 100 being the usual quality
        public float Quality;
        // "-q <quality>" and "-b <kbps>"
        public string CustomString;

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            string      strMode = "";
            string[]    Options;
            int         i;

            if (EncodeMode == enumAacEncodeModes.ENCODE_MODE_AAC_QUALITY) strMode = QualityOption(Quality);
            else {
                Options = (CustomString ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                for (i = 0; i + 1 < Options.Length; i++) {
                    if (Options[i] == "-q") strMode += QualityOption(float.Parse(Options[i + 1], CultureInfo.InvariantCulture));
                    if (Options[i] == "-b") strMode += "-b:a " + int.Parse(Options[i + 1]) + "k ";
                }
            }
            return AudioSoundRecorder.FfmpegEncoder(nFrequency, nChannels) + "-c:a aac " + strMode + "-f adts " + AudioSoundRecorder.Quote(strOutput);
        }

        // ffmpeg's AAC encoder takes 1 as its usual quality
        private static string QualityOption(float fQuality) {
            return "-q:a " + (fQuality / 100).ToString(CultureInfo.InvariantCulture) + " ";
        }
    }

    /// <summary>
    /// ACM codec output: a WAV file in one of the codecs that ffmpeg writes into WAV files, in one of
    /// that codec's formats.
    /// </summary>
    public class AcmSettings : FormatEncoder {
        private class Codec {
            public string strName;
            // Pairs of a format's bits or bitrate, as the format list shows it, and ffmpeg's codec options
            public string[] Variants;
            public int[] Frequencies;
            public int[] Channels;

            public Codec(string strName, string[] Variants, int[] Frequencies, int[] Channels) {
                this.strName = strName;
                this.Variants = Variants;
                this.Frequencies = Frequencies;
                this.Channels = Channels;
            }
        }

        private static readonly int[] m_Frequencies = { 8000, 11025, 22050, 44100 };
        private static readonly int[] m_MonoStereo = { 1, 2 };
        private static readonly Codec[] m_Codecs = {
            new Codec("PCM", new string[] { "8 bit", "pcm_u8", "16 bit", "pcm_s16le" }, m_Frequencies, m_MonoStereo),
            new Codec("Microsoft ADPCM", new string[] { "4 bit", "adpcm_ms" }, m_Frequencies, m_MonoStereo),
            new Codec("IMA ADPCM", new string[] { "4 bit", "adpcm_ima_wav" }, m_Frequencies, m_MonoStereo),
            new Codec("CCITT A-Law", new string[] { "8 bit", "pcm_alaw" }, m_Frequencies, m_MonoStereo),
            new Codec("CCITT u-Law", new string[] { "8 bit", "pcm_mulaw" }, m_Frequencies, m_MonoStereo),
            new Codec("GSM 6.10", new string[] { "13 kbps", "libgsm_ms" }, new int[] { 8000 }, new int[] { 1 }),
            new Codec("MPEG Layer-3", new string[] { "64 kbps", "libmp3lame -b:a 64k", "128 kbps", "libmp3lame -b:a 128k", "192 kbps", "libmp3lame -b:a 192k" },
                      new int[] { 32000, 44100, 48000 }, m_MonoStereo)
        };

        public enumAcmEncodeModes EncodeMode;
        public short CodecIndex;
        public short CodecFormatIndex;

        public short GetCodecsCount() {
            return (short)m_Codecs.Length;
        }

        public string GetCodecDesc(short nCodec) {
            return m_Codecs[nCodec].strName;
        }

        public short GetCodecFormatsCount(short nCodec) {
            Codec   codec = m_Codecs[nCodec];

            return (short)(codec.Frequencies.Length * codec.Variants.Length / 2 * codec.Channels.Length);
        }

        public string GetCodecFormatDesc(short nCodec, short nFormat) {
            int     nFrequency, nVariant, nChannels;

            GetCodecFormat(m_Codecs[nCodec], nFormat, out nFrequency, out nVariant, out nChannels);
            return nFrequency.ToString("N0", CultureInfo.InvariantCulture) + " Hz, " + m_Codecs[nCodec].Variants[nVariant] + ", " + (nChannels == 1 ? "Mono" : "Stereo");
        }

        /// <summary>
        /// The format list runs by frequency, then bits or bitrate, then channels. nVariant is the
        /// position of the format's description in Variants.
        /// </summary>
        private static void GetCodecFormat(Codec codec, short nFormat, out int nFrequency, out int nVariant, out int nChannels) {
            int     nVariants = codec.Variants.Length / 2;

            nChannels = codec.Channels[nFormat % codec.Channels.Length];
            nVariant = nFormat / codec.Channels.Length % nVariants * 2;
            nFrequency = codec.Frequencies[nFormat / codec.Channels.Length / nVariants];
        }

        internal override string GetCommand(string strOutput, int nFrequency, int nChannels) {
            int     nFormatFrequency, nVariant, nFormatChannels;

            GetCodecFormat(m_Codecs[CodecIndex], CodecFormatIndex, out nFormatFrequency, out nVariant, out nFormatChannels);
            return AudioSoundRecorder.FfmpegEncoder(nFrequency, nChannels) + "-c:a " + m_Codecs[CodecIndex].Variants[nVariant + 1] +
                   " -ar " + nFormatFrequency + " -ac " + nFormatChannels + " -f wav " + AudioSoundRecorder.Quote(strOutput);
        }
    }

    public class EncodeFormats {
        public enumEncodingFormats ForRecording;
        public enumEncodingFormats ForExporting;
        public enumResampleModes ResampleMode;
        public int ResampleCustomFrequency;
        public short ResampleCustomChannels;
        // The major formats are libsndfile's (the SF_FORMAT_* types of sndfile.h)
        public SndFileSettings<enumWavEncodeModes> WAV = new SndFileSettings<enumWavEncodeModes>(0x010000);
        public Mp3Settings MP3 = new Mp3Settings();
        public WmaSettings WMA = new WmaSettings();
        public OggSettings OGG = new OggSettings();
        public AacSettings AAC = new AacSettings();
        public SndFileSettings<enumAIFFEncodeModes> AIFF = new SndFileSettings<enumAIFFEncodeModes>(0x020000);
        public SndFileSettings<enumAUEncodeModes> AU = new SndFileSettings<enumAUEncodeModes>(0x030000);
        public SndFileSettings<enumPAFEncodeModes> PAF = new SndFileSettings<enumPAFEncodeModes>(0x050000);
        public SndFileSettings<enumSVXEncodeModes> SVX = new SndFileSettings<enumSVXEncodeModes>(0x060000);
        public SndFileSettings<enumNISTEncodeModes> NIST = new SndFileSettings<enumNISTEncodeModes>(0x070000);
        public SndFileSettings<enumVOCEncodeModes> VOC = new SndFileSettings<enumVOCEncodeModes>(0x080000);
        public SndFileSettings<enumIRCAMEncodeModes> IRCAM = new SndFileSettings<enumIRCAMEncodeModes>(0x0A0000);
        public SndFileSettings<enumW64EncodeModes> W64 = new SndFileSettings<enumW64EncodeModes>(0x0B0000);
        public SndFileSettings<enumPVFEncodeModes> PVF = new SndFileSettings<enumPVFEncodeModes>(0x0E0000);
        public SndFileSettings<enumCAFEncodeModes> CAF = new SndFileSettings<enumCAFEncodeModes>(0x180000);
        public SndFileSettings<enumRAWEncodeModes> RAW = new SndFileSettings<enumRAWEncodeModes>(0x040000);
        public SndFileSettings<enumFLACEncodeModes> FLAC = new SndFileSettings<enumFLACEncodeModes>(0x170000);
        public AcmSettings ACM = new AcmSettings();

        internal FormatEncoder GetEncoder(enumEncodingFormats Format) {
            return new FormatEncoder[] { WAV, MP3, WMA, OGG, AAC, AIFF, AU, PAF, SVX, NIST, VOC, IRCAM, W64, PVF, CAF, RAW, FLAC, ACM }[(int)Format];
        }
    }

    /// <summary>
    /// The recorder control. ExtractAudioFromVideoFile runs the extraction on a thread of its own and
    /// raises its events on the thread of the window that holds the control.
    /// </summary>
    public class AudioSoundRecorder : Control {
        public delegate void EventHandler(object sender, EventArgs e);
        public delegate void AudioExtractFromVideoPercEventHandler(object sender, AudioExtractFromVideoPercEventArgs e);
        public delegate void AudioExtractFromVideoDoneEventHandler(object sender, AudioExtractFromVideoDoneEventArgs e);

        public event EventHandler AudioExtractFromVideoStart;
        public event AudioExtractFromVideoPercEventHandler AudioExtractFromVideoPerc;
        public event AudioExtractFromVideoDoneEventHandler AudioExtractFromVideoDone;

        public EncodeFormats EncodeFormats = new EncodeFormats();

        private bool m_bInitialized;
        private volatile bool m_bRunning;
        private volatile bool m_bAborting;
        private readonly object m_Lock = new object();
        private Process m_Decoder;
        private Process m_Encoder;

        [StructLayout(LayoutKind.Sequential)]
        private struct SF_INFO {
            public long frames;
            public int samplerate;
            public int channels;
            public int format;
            public int sections;
            public int seekable;
        }

        private const int SFM_WRITE = 0x20;

        [DllImport("libsndfile.so.1")] private static extern IntPtr sf_open(string path, int mode, ref SF_INFO sfinfo);
        [DllImport("libsndfile.so.1")] private static extern int sf_format_check(ref SF_INFO info);
        [DllImport("libsndfile.so.1")] private static extern long sf_write_float(IntPtr sndfile, float[] ptr, long items);
        [DllImport("libsndfile.so.1")] private static extern int sf_close(IntPtr sndfile);

        public string EncodeAacCustomString { get { return EncodeFormats.AAC.CustomString; } set { EncodeFormats.AAC.CustomString = value; } }
        public enumAacEncodeModes EncodeAacMode { get { return EncodeFormats.AAC.EncodeMode; } set { EncodeFormats.AAC.EncodeMode = value; } }
        public float EncodeAacQuality { get { return EncodeFormats.AAC.Quality; } set { EncodeFormats.AAC.Quality = value; } }
        /// <summary>
        /// EncodeAacWrapInMP4, EncodeFormatForCdRipping, EncodeMp3Downmix, EncodeOggDownmix,
        /// EncodeOggResampleFreq and SilenceThreshold are only stored in this stub, and no
        /// extraction code reads them, whereas the real control's settings of these names act on
        /// what it records or encodes.
        /// </summary>
        public bool EncodeAacWrapInMP4 { get; set; }
        public enumEncodingFormats EncodeFormatForCdRipping { get; set; }
        public enumEncodingFormats EncodeFormatForExporting { get { return EncodeFormats.ForExporting; } set { EncodeFormats.ForExporting = value; } }
        public enumEncodingFormats EncodeFormatForRecording { get { return EncodeFormats.ForRecording; } set { EncodeFormats.ForRecording = value; } }
        public int EncodeMp3ABR { get { return EncodeFormats.MP3.ABR; } set { EncodeFormats.MP3.ABR = value; } }
        public int EncodeMp3CBR { get { return EncodeFormats.MP3.CBR; } set { EncodeFormats.MP3.CBR = value; } }
        public string EncodeMp3CustomString { get { return EncodeFormats.MP3.CustomString; } set { EncodeFormats.MP3.CustomString = value; } }
        public bool EncodeMp3Downmix { get; set; }
        public enumMp3EncodeModes EncodeMp3Mode { get { return EncodeFormats.MP3.EncodeMode; } set { EncodeFormats.MP3.EncodeMode = value; } }
        public enumMp3EncodePresets EncodeMp3Presets { get { return EncodeFormats.MP3.Preset; } set { EncodeFormats.MP3.Preset = value; } }
        public int EncodeOggBitrate { get { return EncodeFormats.OGG.Bitrate; } set { EncodeFormats.OGG.Bitrate = value; } }
        public string EncodeOggCustomString { get { return EncodeFormats.OGG.CustomString; } set { EncodeFormats.OGG.CustomString = value; } }
        public bool EncodeOggDownmix { get; set; }
        public enumOggEncodeModes EncodeOggMode { get { return EncodeFormats.OGG.EncodeMode; } set { EncodeFormats.OGG.EncodeMode = value; } }
        public float EncodeOggQuality { get { return EncodeFormats.OGG.Quality; } set { EncodeFormats.OGG.Quality = value; } }
        public int EncodeOggResampleFreq { get; set; }
        public int EncodeWmaCBR { get { return EncodeFormats.WMA.CBR; } set { EncodeFormats.WMA.CBR = value; } }
        public enumWmaEncodeModes EncodeWmaMode { get { return EncodeFormats.WMA.EncodeMode; } set { EncodeFormats.WMA.EncodeMode = value; } }
        public int EncodeWmaVBRQuality { get { return EncodeFormats.WMA.Quality; } set { EncodeFormats.WMA.Quality = value; } }
        public short SilenceThreshold { get; set; }

        /// <summary>
        /// In this stub this only sets the flag that ExtractAudioFromVideoFile checks, while the
        /// real control's call sets up its recording system.
        /// </summary>
        public void InitRecordingSystem() {
            m_bInitialized = true;
        }

        /// <summary>
        /// Starts writing the video file's first audio track into strOutputPathname, in the format
        /// EncodeFormats.ForRecording names. Returns an error, and raises no event, when it can't start.
        /// </summary>
        public enumErrorCodes ExtractAudioFromVideoFile(string strOutputPathname, string strVideoPathname) {
            FormatEncoder   Encoder;

            if (!m_bInitialized) return enumErrorCodes.SndErr_NotInitialized;
            if (m_bRunning) return enumErrorCodes.SndErr_AlreadyRunning;
            if (!File.Exists(strVideoPathname)) return enumErrorCodes.SndErr_FileNotFound;

            // Callers build Windows paths
            strOutputPathname = strOutputPathname.Replace('\\', Path.DirectorySeparatorChar);
            Encoder = EncodeFormats.GetEncoder(EncodeFormats.ForRecording);
            m_bRunning = true;
            m_bAborting = false;
            if (AudioExtractFromVideoStart != null) AudioExtractFromVideoStart(this, EventArgs.Empty);
            new Thread(() => Extract(Encoder, strOutputPathname, strVideoPathname)) { IsBackground = true }.Start();
            return enumErrorCodes.SndErr_NoError;
        }

        /// <summary>
        /// Stops the running extraction; AudioExtractFromVideoDone follows with SndErr_Aborted.
        /// </summary>
        public void ExtractAudioAbort() {
            lock (m_Lock) {
                if (!m_bRunning) return;
                m_bAborting = true;
                Kill(m_Decoder);
                Kill(m_Encoder);
            }
        }

        internal static string Quote(string strArgument) {
            return "\"" + strArgument.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
        }

        // ffmpeg reading the raw 16 bit PCM that the decoder gives, up to its output options
        internal static string FfmpegEncoder(int nFrequency, int nChannels) {
            return "ffmpeg -v error -f s16le -ar " + nFrequency + " -ac " + nChannels + " -i - -y ";
        }

        private void Extract(FormatEncoder Encoder, string strOutput, string strVideo) {
            enumErrorCodes  nResult;

            try {
                nResult = Run(Encoder, strOutput, strVideo);
            }
            catch (Exception) {
                nResult = enumErrorCodes.SndErr_EncoderFailed;
            }
            lock (m_Lock) {
                Kill(m_Decoder);
                Kill(m_Encoder);
                m_Decoder = m_Encoder = null;
                if (m_bAborting) nResult = enumErrorCodes.SndErr_Aborted;
                if (nResult != enumErrorCodes.SndErr_NoError) File.Delete(strOutput);
                m_bRunning = false;
            }
            BeginInvoke((MethodInvoker)delegate {
                if (AudioExtractFromVideoDone != null) AudioExtractFromVideoDone(this, new AudioExtractFromVideoDoneEventArgs { nResult = nResult });
            });
        }

        private enumErrorCodes Run(FormatEncoder Encoder, string strOutput, string strVideo) {
            Dictionary<string, string>  Track = new Dictionary<string, string>();
            Process                     Probe;
            SF_INFO                     Info = new SF_INFO();
            IntPtr                      hSndFile = IntPtr.Zero;
            Stream                      Input, Output = null;
            byte[]                      Buffer;
            float[]                     Samples = null;
            int                         nRead, nSampleSize;
            long                        nDone = 0, nTotal;
            short                       nPercentage = 0, nNewPercentage;
            double                      dDuration;
            string                      strCommand;

            Probe = StartProcess("ffprobe -v error -select_streams a:0 -show_entries stream=sample_rate,channels:format=duration -of default=nw=1 " + Quote(strVideo), false);
            foreach (string strLine in Probe.StandardOutput.ReadToEnd().Split('\n')) if (strLine.Contains("=")) Track[strLine.Split('=')[0]] = strLine.Split('=')[1].Trim();
            Probe.WaitForExit();
            if (Probe.ExitCode != 0) return enumErrorCodes.SndErr_CannotReadVideo;
            if (!Track.ContainsKey("sample_rate")) return enumErrorCodes.SndErr_NoAudioTrack;

            Info.samplerate = int.Parse(Track["sample_rate"]);
            Info.channels = int.Parse(Track["channels"]);
            if (EncodeFormats.ResampleMode == enumResampleModes.RESAMPLE_MODE_CUSTOM_FREQ_CUSTOM_CHANS) {
                Info.samplerate = EncodeFormats.ResampleCustomFrequency;
                Info.channels = EncodeFormats.ResampleCustomChannels;
            }
            Info.format = Encoder.SndFileFormat;
            // Formats such as SVX hold one channel only
            if (Info.format != 0 && sf_format_check(ref Info) == 0) Info.channels = 1;
            nSampleSize = Info.format != 0 ? 4 : 2;
            double.TryParse(Track.ContainsKey("duration") ? Track["duration"] : "", NumberStyles.Float, CultureInfo.InvariantCulture, out dDuration);
            nTotal = (long)(dDuration * Info.samplerate * Info.channels * nSampleSize);

            lock (m_Lock) {
                if (m_bAborting) return enumErrorCodes.SndErr_Aborted;
                m_Decoder = StartProcess("ffmpeg -v error -nostdin -i " + Quote(strVideo) + " -map 0:a:0 -f " + (Info.format != 0 ? "f32le" : "s16le") + " -ar " + Info.samplerate + " -ac " + Info.channels + " -", false);
                strCommand = Encoder.GetCommand(strOutput, Info.samplerate, Info.channels);
                if (strCommand != null) m_Encoder = StartProcess(strCommand, true);
            }
            Input = m_Decoder.StandardOutput.BaseStream;
            if (strCommand != null) Output = m_Encoder.StandardInput.BaseStream;
            else {
                hSndFile = sf_open(strOutput, SFM_WRITE, ref Info);
                if (hSndFile == IntPtr.Zero) return enumErrorCodes.SndErr_EncoderFailed;
            }

            try {
                Buffer = new byte[4096 * nSampleSize * Info.channels];
                if (Output == null) Samples = new float[Buffer.Length / 4];
                while ((nRead = ReadFull(Input, Buffer)) > 0) {
                    if (Output != null) Output.Write(Buffer, 0, nRead);
                    else {
                        System.Buffer.BlockCopy(Buffer, 0, Samples, 0, nRead);
                        if (sf_write_float(hSndFile, Samples, nRead / 4) != nRead / 4) return enumErrorCodes.SndErr_EncoderFailed;
                    }
                    nDone += nRead;
                    nNewPercentage = nTotal > 0 ? (short)Math.Min(100, nDone * 100 / nTotal) : (short)0;
                    if (nNewPercentage != nPercentage) RaisePerc(nPercentage = nNewPercentage);
                }
            }
            finally {
                if (Output != null) Output.Close();
                if (hSndFile != IntPtr.Zero) sf_close(hSndFile);
            }

            m_Decoder.WaitForExit();
            if (m_Decoder.ExitCode != 0 || nDone == 0) return enumErrorCodes.SndErr_CannotReadVideo;
            if (m_Encoder != null) {
                m_Encoder.WaitForExit();
                if (m_Encoder.ExitCode != 0) return enumErrorCodes.SndErr_EncoderFailed;
            }
            return enumErrorCodes.SndErr_NoError;
        }

        private void RaisePerc(short nPercentage) {
            BeginInvoke((MethodInvoker)delegate {
                if (AudioExtractFromVideoPerc != null) AudioExtractFromVideoPerc(this, new AudioExtractFromVideoPercEventArgs { nPercentage = nPercentage });
            });
        }

        // Reads until the buffer is full or the stream ends, so that only the last block is short
        private static int ReadFull(Stream Input, byte[] Buffer) {
            int     nRead = 0, n;

            while (nRead < Buffer.Length && (n = Input.Read(Buffer, nRead, Buffer.Length - nRead)) > 0) nRead += n;
            return nRead;
        }

        // The command is the program, a space and its arguments
        private static Process StartProcess(string strCommand, bool bWritesInput) {
            ProcessStartInfo    StartInfo = new ProcessStartInfo(strCommand.Substring(0, strCommand.IndexOf(' ')), strCommand.Substring(strCommand.IndexOf(' ') + 1));

            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardInput = bWritesInput;
            StartInfo.RedirectStandardOutput = !bWritesInput;
            return Process.Start(StartInfo);
        }

        private static void Kill(Process process) {
            try {
                if (process != null && !process.HasExited) process.Kill();
            }
            catch (InvalidOperationException) {
            }
        }
    }
}
