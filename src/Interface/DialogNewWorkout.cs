/*
 * A dialog for picking one of three workout levels from a list, closed with OK or Cancel through
 * the buttons' DialogResult values. The constructor builds the controls and then loads their text
 * from Tiger_Text_System. The chosen level lives in m_eLevel, which list selection changes update
 * and the WorkoutLevel setter drives from the other side.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BrainTrainer
{
class DialogNewWorkout : Form
{
	private Label label1;
	private ListBox listBox1;
	private Label label2;
	private Button button1;
	private Button button2;
	private System.ComponentModel.Container components = null;

	protected TIGER_WORKOUT_LEVEL m_eLevel;

	public DialogNewWorkout()
	{
		// Stays false if either setup call throws, so the finally block disposes the half-built
		// form before the exception leaves the constructor.
		bool bCreateSucceeded = false;

		try
		{
			InitializeComponent();

			InitialiseAfterLayout();

			bCreateSucceeded = true;
		}
		finally
		{
			if ( bCreateSucceeded == false )
			{
				base.Dispose(true);
			}
		}
	}

	private void InitializeComponent()
	{
		label1 = new Label();
		listBox1 = new ListBox();
		label2 = new Label();
		button1 = new Button();
		button2 = new Button();
		SuspendLayout();

		label1.BorderStyle = BorderStyle.Fixed3D;
		label1.Location = new Point(35, 27);
		label1.Name = "label1";
		label1.Size = new Size(222, 72);
		label1.TabIndex = 0;
		label1.Text = "...";

		listBox1.FormattingEnabled = true;
		listBox1.Location = new Point(35, 137);
		listBox1.Name = "listBox1";
		listBox1.Size = new Size(222, 43);
		listBox1.TabIndex = 1;
		listBox1.SelectedIndexChanged += new EventHandler(listBox1_SelectedIndexChanged);

		label2.AutoSize = true;
		label2.Location = new Point(34, 118);
		label2.Name = "label2";
		label2.Size = new Size(16, 13);
		label2.TabIndex = 2;
		label2.Text = "...";

		button1.Location = new Point(36, 207);
		button1.Name = "button1";
		button1.Size = new Size(75, 23);
		button1.TabIndex = 3;
		button1.Text = "...";
		button1.UseVisualStyleBackColor = true;

		button2.Location = new Point(182, 206);
		button2.Name = "button2";
		button2.Size = new Size(75, 23);
		button2.TabIndex = 4;
		button2.Text = "...";
		button2.UseVisualStyleBackColor = true;

		AutoScaleDimensions = new SizeF(6F, 13F);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(292, 257);
		ControlBox = false;
		Controls.Add(button2);
		Controls.Add(button1);
		Controls.Add(label2);
		Controls.Add(listBox1);
		Controls.Add(label1);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		Name = "DialogNewWorkout";
		Text = "...";
		ResumeLayout(false);
		PerformLayout();
	}

	public TIGER_WORKOUT_LEVEL WorkoutLevel
	{
		get
		{
			var eLevel = m_eLevel;
			return eLevel;
		}
		set
		{
			// The enum value is used directly as the list index, so it must lie within the three
			// items added in InitialiseAfterLayout, or ListBox throws ArgumentOutOfRangeException.
			// Setting the index also fires the change handler, which writes the same level.
			listBox1.SelectedIndex = (int)value;
			m_eLevel = value;
		}
	}

	protected void InitialiseAfterLayout()
	{
		SuspendLayout();

		Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_TITLE_NEW_WORKOUT);
		label1.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_NEW_WORKOUT_LEVEL);
		label2.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_NEW_WORKOUT_INFO);

		button1.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_OK);
		button1.DialogResult = DialogResult.OK;

		button2.Text = Tiger_Text_System.GetText(TIGER_TEXT_TYPE.TEXT_CANCEL);
		button2.DialogResult = DialogResult.Cancel;

		for ( int iIndex = 0; iIndex < 3; iIndex++ )
		{
			// Reads three consecutive text ids starting at TEXT_WORKOUT_LEVEL_EASY, so list
			// position i shows that id plus i. The handler below relies on this when it casts the
			// position back to a level.
			listBox1.Items.Add(Tiger_Text_System.GetText((TIGER_TEXT_TYPE) ( (int)TIGER_TEXT_TYPE.TEXT_WORKOUT_LEVEL_EASY + iIndex )));
		}

		m_eLevel = TIGER_WORKOUT_LEVEL.WORKOUT_EASY;
		listBox1.SelectedIndex = 0;

		ResumeLayout();
	}

	private void listBox1_SelectedIndexChanged(object sender, EventArgs e)
	{
		m_eLevel = (TIGER_WORKOUT_LEVEL)listBox1.SelectedIndex;
	}

	protected override void Dispose(bool disposing)
	{
		if ( disposing )
		{
			try
			{
				components?.Dispose();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}
		else
		{
			base.Dispose(disposing);
		}
	}
}

}
