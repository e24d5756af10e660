/*
 * A modal dialog that lists the recorder's ACM codecs and, for the chosen codec, that codec's
 * formats, then hands the chosen pair of indices back. Before showing it, the caller sets
 * m_recorder and the starting indices. Load fills the codec list and selects the stored codec.
 * That selection raises SelectedIndexChanged, which refills the format list before the stored
 * format is selected. OK copies both selected indices back into the public fields and closes the
 * dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using AudioSoundRecorder;

namespace VideoClipAudioExtractor {
    /// <summary>
    /// Lets the user pick one of the recorder's ACM codecs and one of that codec's formats.
    /// </summary>
    public class FormACMCodecs : System.Windows.Forms.Form {

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label labelCodec;
        private System.Windows.Forms.Label labelFormat;
        private System.Windows.Forms.ComboBox comboBoxCodecs;
        private System.Windows.Forms.ComboBox comboBoxFormats;
        private Button buttonOK;

        // Set by the caller before ShowDialog; the indices are read back afterwards.
        public AudioSoundRecorder.AudioSoundRecorder m_recorder;
        public short m_ACMCodec;
        public short m_ACMCodecFormat;

        /// <summary>
        /// ctor.
        /// </summary>
        public FormACMCodecs() {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the codecs and selects the codec and format that the caller passed in.
        /// </summary>
        private void FormACMCodecs_Load(object sender, EventArgs e) {
            short   i;

            for (i = 0; i < m_recorder.EncodeFormats.ACM.GetCodecsCount(); i++) this.comboBoxCodecs.Items.Add(m_recorder.EncodeFormats.ACM.GetCodecDesc(i));
            // Setting SelectedIndex raises comboBoxCodecs_SelectedIndexChanged, which fills the
            // format list, so the format check below already sees that codec's format count. A
            // stored codec index past the list, such as 9 when only 5 codecs are listed, falls
            // back to the first codec.
            if (m_ACMCodec < this.comboBoxCodecs.Items.Count) this.comboBoxCodecs.SelectedIndex = m_ACMCodec;
            else this.comboBoxCodecs.SelectedIndex = 0;
            if (m_ACMCodecFormat < this.comboBoxFormats.Items.Count) this.comboBoxFormats.SelectedIndex = m_ACMCodecFormat;
        }

        /// <summary>
        /// Lists the formats of the chosen codec, the first one selected.
        /// </summary>
        private void comboBoxCodecs_SelectedIndexChanged(object sender, EventArgs e) {
            short   i;
            short   nCodec = (short)this.comboBoxCodecs.SelectedIndex;

            // Clearing first keeps the previous codec's formats out of the list.
            this.comboBoxFormats.Items.Clear();
            for (i = 0; i < m_recorder.EncodeFormats.ACM.GetCodecFormatsCount(nCodec); i++) this.comboBoxFormats.Items.Add(m_recorder.EncodeFormats.ACM.GetCodecFormatDesc(nCodec, i));
            this.comboBoxFormats.SelectedIndex = 0;
        }

        /// <summary>
        /// Setting DialogResult closes the modal dialog. Closing it any other way leaves m_ACMCodec
        /// and m_ACMCodecFormat as the caller set them.
        /// </summary>
        private void buttonOK_Click(object sender, EventArgs e) {
            m_ACMCodec = (short)this.comboBoxCodecs.SelectedIndex;
            m_ACMCodecFormat = (short)this.comboBoxFormats.SelectedIndex;
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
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
            this.labelCodec = new System.Windows.Forms.Label();
            this.labelFormat = new System.Windows.Forms.Label();
            this.comboBoxCodecs = new System.Windows.Forms.ComboBox();
            this.comboBoxFormats = new System.Windows.Forms.ComboBox();
            this.buttonOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // labelCodec
            // 
            this.labelCodec.Location = new System.Drawing.Point(16, 16);
            this.labelCodec.Name = "labelCodec";
            this.labelCodec.Size = new System.Drawing.Size(184, 16);
            this.labelCodec.TabIndex = 0;
            this.labelCodec.Text = "ACM codec";
            // 
            // comboBoxCodecs
            // 
            this.comboBoxCodecs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxCodecs.Location = new System.Drawing.Point(16, 32);
            this.comboBoxCodecs.Name = "comboBoxCodecs";
            this.comboBoxCodecs.Size = new System.Drawing.Size(300, 21);
            this.comboBoxCodecs.TabIndex = 1;
            this.comboBoxCodecs.SelectedIndexChanged += new System.EventHandler(this.comboBoxCodecs_SelectedIndexChanged);
            // 
            // labelFormat
            // 
            this.labelFormat.Location = new System.Drawing.Point(16, 64);
            this.labelFormat.Name = "labelFormat";
            this.labelFormat.Size = new System.Drawing.Size(184, 16);
            this.labelFormat.TabIndex = 2;
            this.labelFormat.Text = "Codec format";
            // 
            // comboBoxFormats
            // 
            this.comboBoxFormats.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxFormats.Location = new System.Drawing.Point(16, 80);
            this.comboBoxFormats.Name = "comboBoxFormats";
            this.comboBoxFormats.Size = new System.Drawing.Size(300, 21);
            this.comboBoxFormats.TabIndex = 3;
            // 
            // buttonOK
            // 
            this.buttonOK.Location = new System.Drawing.Point(124, 116);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(84, 24);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // FormACMCodecs
            // 
            this.AcceptButton = this.buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(332, 156);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.comboBoxFormats);
            this.Controls.Add(this.labelFormat);
            this.Controls.Add(this.comboBoxCodecs);
            this.Controls.Add(this.labelCodec);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormACMCodecs";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose the ACM codec and its format";
            this.Load += new System.EventHandler(this.FormACMCodecs_Load);
            this.ResumeLayout(false);

        }
    }
}
