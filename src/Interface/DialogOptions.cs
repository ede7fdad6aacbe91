/*
 * Lets the user choose a puzzle size for each game type whose options mark it as sizeable, picking
 * either a default entry or one of that type's valid sizes, and keeps the choices in a copy of the
 * size array it was given. The constructor clones the array, builds the controls, then fills the
 * game list and selects its first row. Selecting that row runs the handler that refills the size
 * list. Picking a size writes it back into the copy at that game type's slot, and the caller reads
 * the result through Sizes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrainTrainer
{
/// <summary>
/// Options: the puzzle size of each sizeable game, used when that game is played alone.
/// </summary>
class DialogOptions : Form
{
	private Label label1;
	private ListBox listBox1;
	private Label label2;
	private ListBox listBox2;
	private Button button1;
	private Button button2;
	private System.ComponentModel.Container components = null;

	protected Tiger_Game_Size[] m_axSizes;
	/// <summary>
	/// Maps each row of listBox1 to its game type, because only sizeable types get a row, so row
	/// numbers and type values can differ.
	/// </summary>
	protected List<TIGER_GAME_TYPE> m_hleTypes = new List<TIGER_GAME_TYPE>();

	public DialogOptions(Tiger_Game_Size[] axSizes)
	{
		// The edits below replace elements of this clone, so the caller's array is left as it was
		// until the caller reads Sizes.
		m_axSizes = (Tiger_Game_Size[])axSizes.Clone();

		InitializeComponent();

		InitialiseAfterLayout();
	}

	private void InitializeComponent()
	{
		label1 = new Label();
		listBox1 = new ListBox();
		label2 = new Label();
		listBox2 = new ListBox();
		button1 = new Button();
		button2 = new Button();
		SuspendLayout();

		label1.AutoSize = true;
		label1.Location = new Point(34, 20);
		label1.Name = "label1";
		label1.TabIndex = 0;

		listBox1.FormattingEnabled = true;
		listBox1.Location = new Point(35, 40);
		listBox1.Name = "listBox1";
		listBox1.Size = new Size(150, 108);
		listBox1.TabIndex = 1;
		listBox1.SelectedIndexChanged += new EventHandler(listBox1_SelectedIndexChanged);

		label2.AutoSize = true;
		label2.Location = new Point(204, 20);
		label2.Name = "label2";
		label2.TabIndex = 2;

		listBox2.FormattingEnabled = true;
		listBox2.Location = new Point(205, 40);
		listBox2.Name = "listBox2";
		listBox2.Size = new Size(100, 108);
		listBox2.TabIndex = 3;
		listBox2.SelectedIndexChanged += new EventHandler(listBox2_SelectedIndexChanged);

		button1.Location = new Point(35, 170);
		button1.Name = "button1";
		button1.Size = new Size(75, 23);
		button1.TabIndex = 4;
		button1.UseVisualStyleBackColor = true;

		button2.Location = new Point(230, 170);
		button2.Name = "button2";
		button2.Size = new Size(75, 23);
		button2.TabIndex = 5;
		button2.UseVisualStyleBackColor = true;

		AutoScaleDimensions = new SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(340, 215);
		ControlBox = false;
		Controls.Add(button2);
		Controls.Add(button1);
		Controls.Add(listBox2);
		Controls.Add(label2);
		Controls.Add(listBox1);
		Controls.Add(label1);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		Name = "DialogOptions";
		ResumeLayout(false);
		PerformLayout();
	}

	public Tiger_Game_Size[] Sizes
	{
		get
		{
			return m_axSizes;
		}
	}

	protected void InitialiseAfterLayout()
	{
		SuspendLayout();

		Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_TITLE_OPTIONS);
		label1.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OPTIONS_GAME);
		label2.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OPTIONS_SIZE);

		button1.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OK);
		button1.DialogResult = DialogResult.OK;
		AcceptButton = button1;

		button2.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_CANCEL);
		button2.DialogResult = DialogResult.Cancel;
		CancelButton = button2;

		Tiger_Game_Options hOptions = Game_Data_System.GetGameOptions();
		for ( int iType = 0; iType < (int)TIGER_GAME_TYPE.TGT_MAX; iType++ )
		{
			if ( hOptions.GetOptionsForType((TIGER_GAME_TYPE)iType).Sizeable )
			{
				m_hleTypes.Add((TIGER_GAME_TYPE)iType);
				listBox1.Items.Add(Tiger_Text_System.GetText((TIGER_TEXT_TYPE) ( (int)TIGER_TEXT_TYPE.TIGER_TEXT_GAME_NAME_0 + iType )));
			}
		}
		// Setting the index fires listBox1_SelectedIndexChanged, which fills listBox2 for the
		// first game.
		listBox1.SelectedIndex = 0;

		ResumeLayout();
	}

	protected Tiger_Game_Size[] GetValidSizes()
	{
		return Game_Data_System.GetGameOptions().GetOptionsForType(m_hleTypes[listBox1.SelectedIndex]).GetValidSizes();
	}

	private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
	{
		// The size array is indexed by game type value, not by list row.
		Tiger_Game_Size xChosen = m_axSizes[(int)m_hleTypes[listBox1.SelectedIndex]];

		listBox2.Items.Clear();
		listBox2.Items.Add(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OPTIONS_DEFAULT));
		// Row 0 is the default entry and stays selected unless a valid size matches the stored
		// one. For example, a stored 4x4 that is the second valid size selects row 2.
		int iSelected = 0;
		foreach ( Tiger_Game_Size xSize in GetValidSizes() )
		{
			if ( xSize.m_iX == xChosen.m_iX && xSize.m_iY == xChosen.m_iY )
				iSelected = listBox2.Items.Count;
			listBox2.Items.Add(String.Format(Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OPTIONS_SIZE_FORMAT), xSize.m_iX, xSize.m_iY));
		}
		listBox2.SelectedIndex = iSelected;
	}

	private void listBox2_SelectedIndexChanged(object sender, EventArgs e)
	{
		int iType = (int)m_hleTypes[listBox1.SelectedIndex];
		// Row 0 stores the default as 0x0. Row n stores valid size n-1, which removes the offset
		// added by the default row.
		m_axSizes[iType] = ( listBox2.SelectedIndex > 0 ) ? GetValidSizes()[listBox2.SelectedIndex - 1] : new Tiger_Game_Size(0, 0);
	}

	protected override void Dispose(bool disposing)
	{
		if ( disposing )
		{
			components?.Dispose();
		}
		base.Dispose(disposing);
	}
}

}
