/*
 * A modal picker that lists game types under spacer headings and lets the user pick one or ask for
 * a random one; the caller reads GameType once the dialog closes. The list rows and the
 * m_haeGameTypes array are parallel, so a row's index is also the index of its game type. Picking
 * a real type loads its preview bitmap and description and enables OK. Picking a spacer clears the
 * preview and disables OK. Random Puzzle stores a drawn type and closes the dialog with OK without
 * using the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace BrainTrainer
{
    class DialogNewPuzzle
        : Form
    {
        private ListBox GameTypeList;
        private GroupBox ImagePreview;
        private Label label1;
        private Label TextPreview;
        private Button ButtonOK;
        private Button ButtonCancel;
        private PictureBox PictureBox;
        private Label PreviewImageLabel;
        private Button RandomPuzzle;
        private System.ComponentModel.Container components;
        /// <summary>
        /// The chosen game type, returned by GameType; it stays TGT_NONE until a real type is
        /// picked or drawn.
        /// </summary>
        protected TIGER_GAME_TYPE m_eType;
        /// <summary>
        /// Game type for each list row, in row order; TGT_NONE marks a heading row, not a playable
        /// type.
        /// </summary>
        protected TIGER_GAME_TYPE[] m_haeGameTypes;
        /// <summary>
        /// Display strings, one per row of m_haeGameTypes.
        /// </summary>
        protected String[] m_haxDescriptions;
        protected Image hImage;

        /// <summary>
        /// If either initialisation step throws, the finally block disposes the half-built form
        /// before the exception leaves the constructor; bInitialized is set only after both steps
        /// succeed.
        /// </summary>
        public DialogNewPuzzle()
            : base()
        {
            bool bInitialized = false;

            try
            {
                InitializeComponent();
                InitialiseAfterLayout();

                bInitialized = true;
            }
            finally
            {
                if (!bInitialized)
                {
                    base.Dispose(true);
                }
            }
        }

        private void ReleaseComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        private void InitializeComponent()
        {
            this.GameTypeList = new System.Windows.Forms.ListBox();
            this.ImagePreview = new System.Windows.Forms.GroupBox();
            this.PreviewImageLabel = new System.Windows.Forms.Label();
            this.PictureBox = new System.Windows.Forms.PictureBox();
            this.label1 = new System.Windows.Forms.Label();
            this.TextPreview = new System.Windows.Forms.Label();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.RandomPuzzle = new System.Windows.Forms.Button();
            this.ImagePreview.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // GameTypeList
            // 
            this.GameTypeList.FormattingEnabled = true;
            this.GameTypeList.Location = new System.Drawing.Point(27, 41);
            this.GameTypeList.Name = "GameTypeList";
            this.GameTypeList.Size = new System.Drawing.Size(154, 290);
            this.GameTypeList.TabIndex = 0;
            // 
            // ImagePreview
            // 
            this.ImagePreview.Controls.Add(this.PreviewImageLabel);
            this.ImagePreview.Controls.Add(this.PictureBox);
            this.ImagePreview.Location = new System.Drawing.Point(204, 42);
            this.ImagePreview.Name = "ImagePreview";
            this.ImagePreview.Size = new System.Drawing.Size(200, 207);
            this.ImagePreview.TabIndex = 1;
            this.ImagePreview.TabStop = false;
            // 
            // PreviewImageLabel
            // 
            this.PreviewImageLabel.AutoSize = true;
            this.PreviewImageLabel.BackColor = System.Drawing.SystemColors.Control;
            this.PreviewImageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.PreviewImageLabel.Location = new System.Drawing.Point(51, 97);
            this.PreviewImageLabel.Name = "PreviewImageLabel";
            this.PreviewImageLabel.Size = new System.Drawing.Size(99, 17);
            this.PreviewImageLabel.TabIndex = 1;
            this.PreviewImageLabel.Text = "Preview Image";
            // 
            // PictureBox
            // 
            this.PictureBox.Location = new System.Drawing.Point(10, 18);
            this.PictureBox.Name = "PictureBox";
            this.PictureBox.Size = new System.Drawing.Size(180, 180);
            this.PictureBox.TabIndex = 0;
            this.PictureBox.TabStop = false;
            this.PictureBox.Visible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 18);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(163, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Choose a game type from the list:";
            // 
            // TextPreview
            // 
            this.TextPreview.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.TextPreview.Location = new System.Drawing.Point(204, 259);
            this.TextPreview.Name = "TextPreview";
            this.TextPreview.Size = new System.Drawing.Size(200, 71);
            this.TextPreview.TabIndex = 3;
            // 
            // ButtonOK
            // 
            this.ButtonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.ButtonOK.Location = new System.Drawing.Point(57, 349);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(75, 23);
            this.ButtonOK.TabIndex = 4;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.ButtonCancel.Location = new System.Drawing.Point(302, 349);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(75, 23);
            this.ButtonCancel.TabIndex = 5;
            this.ButtonCancel.Text = "Cancel";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            // 
            // RandomPuzzle
            // 
            this.RandomPuzzle.Location = new System.Drawing.Point(167, 348);
            this.RandomPuzzle.Name = "RandomPuzzle";
            this.RandomPuzzle.Size = new System.Drawing.Size(100, 23);
            this.RandomPuzzle.TabIndex = 6;
            this.RandomPuzzle.Text = "Random Puzzle";
            this.RandomPuzzle.UseVisualStyleBackColor = true;
            this.RandomPuzzle.Click += new System.EventHandler(this.RandomPuzzle_Click);
            // 
            // DialogNewPuzzle
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 398);
            this.Controls.Add(this.RandomPuzzle);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.TextPreview);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.ImagePreview);
            this.Controls.Add(this.GameTypeList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "DialogNewPuzzle";
            this.Text = "New Workout";
            this.ImagePreview.ResumeLayout(false);
            this.ImagePreview.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.PictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        public TIGER_GAME_TYPE GameType
        {
            get
            {
                return m_eType;
            }
        }

        /// <summary>
        /// Replaces the designer's fixed captions with texts from Tiger_Text_System, then fills the
        /// list and sets the start state with no selection and OK disabled.
        /// </summary>
        protected void InitialiseAfterLayout()
        {
            SuspendLayout();

            label1.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_NEWDLGCHOOSETYPE);
            ButtonOK.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_OK);
            ButtonCancel.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_CANCEL);
            PreviewImageLabel.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_NEWDLGPREVIEW);
            Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_NEWDLGCAPTION);
            RandomPuzzle.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TTT_RANDOMPUZZLE);

            hImage = null;

            // Row order here sets both the display order and the lookup in
            // GameTypeList_SelectedValueChanged. Each TGT_NONE entry becomes a heading row.
            TIGER_GAME_TYPE[] haeGameTypes = new TIGER_GAME_TYPE[]
            {
            TIGER_GAME_TYPE.TGT_NONE, //SPACER
            TIGER_GAME_TYPE.TGT_ANIMALS,
            TIGER_GAME_TYPE.TGT_MEMORYCARDS,
            TIGER_GAME_TYPE.TGT_MEMORYWORDS,
            TIGER_GAME_TYPE.TGT_NONE, //SPACER
            TIGER_GAME_TYPE.TGT_MAGIC,
            TIGER_GAME_TYPE.TGT_CALCULATION,
            TIGER_GAME_TYPE.TGT_COWSANDBULLS,
            TIGER_GAME_TYPE.TGT_NONE, //SPACER
            TIGER_GAME_TYPE.TGT_JIGSAW,
            TIGER_GAME_TYPE.TGT_NPUZZLE,
            TIGER_GAME_TYPE.TGT_NOMINOES,
            TIGER_GAME_TYPE.TGT_TILES,
            TIGER_GAME_TYPE.TGT_TILTMAZE,
            TIGER_GAME_TYPE.TGT_NONE, //SPACER
            TIGER_GAME_TYPE.TGT_ANAGRAMS,
            TIGER_GAME_TYPE.TGT_CODEWORDS,
            TIGER_GAME_TYPE.TGT_WORDSEARCH
            };

            m_haeGameTypes = haeGameTypes;

            Int32 iDescriptionIters;
            String[] haxDescriptions = new String[m_haeGameTypes.Length];

            iDescriptionIters = 0;

            // Spacers take successive heading texts: the first TGT_NONE (row 0) gets
            // TTT_GTSPACER1, the second (row 4) gets TTT_GTSPACER1 + 1, and so on. Game rows get
            // their name at TIGER_TEXT_GAME_NAME_0 plus the enum value and are indented four
            // spaces so they sit under their heading.
            for (Int32 i = 0; i < haeGameTypes.Length; i++)
            {
                if (haeGameTypes[i] == TIGER_GAME_TYPE.TGT_NONE)
                {
                    haxDescriptions[i] = Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.TTT_GTSPACER1 + iDescriptionIters));
                    iDescriptionIters++;
                }
                else
                {
                    haxDescriptions[i] = String.Format("    {0}", Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + (int)haeGameTypes[i])));
                }
            }

            // Rows are added in the same order as haeGameTypes, which keeps list indexes aligned
            // with m_haeGameTypes.
            GameTypeList.Items.AddRange(haxDescriptions);

            GameTypeList.SelectedIndexChanged += new System.EventHandler(GameTypeList_SelectedValueChanged);

            AcceptButton = ButtonOK;
            CancelButton = ButtonCancel;

            ButtonOK.Enabled = false;
            GameTypeList.SelectedIndex = -1;
            m_eType = TIGER_GAME_TYPE.TGT_NONE;

            ResumeLayout();
        }

        /// <summary>
        /// SelectedIndex is -1 when nothing is selected, and then OK is only disabled. A spacer row
        /// hides the image, shows the placeholder label and clears the text. m_eType keeps its
        /// previous value in that case.
        /// </summary>
        protected void GameTypeList_SelectedValueChanged(Object hSender, System.EventArgs hArgs)
        {
            if (GameTypeList.SelectedIndex >= 0)
            {
                if (m_haeGameTypes[GameTypeList.SelectedIndex] != TIGER_GAME_TYPE.TGT_NONE)
                {
                    SuspendLayout();

                    m_eType = m_haeGameTypes[GameTypeList.SelectedIndex];

                    ButtonOK.Enabled = true;

                    hImage = Tiger_Graphics.GetGameTypeBitmap(m_haeGameTypes[GameTypeList.SelectedIndex]);
                    PictureBox.Image = hImage;
                    PictureBox.Visible = true;

                    PreviewImageLabel.Visible = false;

                    // Descriptions are looked up by offsetting TTT_WORDSEARCH_DESC by the game
                    // type's enum value.
                    TextPreview.Text = Tiger_Text_System.GetText((TIGER_TEXT_TYPE)((int)m_eType + (int)TIGER_TEXT_TYPE.TTT_WORDSEARCH_DESC));

                    ResumeLayout();
                    // Returns early so the shared OK-disable step below runs only for spacer rows
                    // or for no selection.
                    return;
                }
                else
                {
                    SuspendLayout();
                    PictureBox.Visible = false;
                    PreviewImageLabel.Visible = true;
                    TextPreview.Text = "";

                    ResumeLayout();
                }
            }

            ButtonOK.Enabled = false;
        }

        protected override void OnPaint(PaintEventArgs hArgs)
        {
            base.OnPaint(hArgs);
        }

        /// <summary>
        /// Draws from 0 up to TGT_MAX - 1, since the upper bound of Random.Next is exclusive. It
        /// redraws until the value is neither TGT_NONE nor TGT_BALLS, so the result can be any
        /// other enum value below TGT_MAX, not only the ones shown in the list.
        /// </summary>
        private void RandomPuzzle_Click(object sender, EventArgs e)
        {
            TIGER_GAME_TYPE eType;

            Random rndValue = new Random();
            eType = TIGER_GAME_TYPE.TGT_NONE;

            while (eType == TIGER_GAME_TYPE.TGT_NONE || eType == TIGER_GAME_TYPE.TGT_BALLS)
            {
                eType = (TIGER_GAME_TYPE)rndValue.Next(0, (int)TIGER_GAME_TYPE.TGT_MAX);
            }

            m_eType = eType;

            // Setting DialogResult on a dialog shown with ShowDialog closes it, so the caller sees
            // OK just as if the OK button had been pressed.
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// On disposing, the designer container is released first. The finally block still disposes
        /// the base form if that release throws.
        /// </summary>
        protected override void Dispose(bool bDisposing)
        {
            if (bDisposing)
            {
                try
                {
                    ReleaseComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
    }
}
