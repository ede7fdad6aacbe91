/*
 * Inert list element: it draws nothing, ignores position and size, reports zero size, and both
 * save and load return false.
 */
namespace BrainTrainer
{
	using System.Drawing;
	using System.Windows.Forms;
	using System.Runtime.Serialization;

	internal class Interface_Element_List : Interface_Element
	{
		#region Interface Methods

		/// <summary>
		/// Returns false without writing anything, so no state for this element reaches the stream.
		/// </summary>
		public override bool SaveToStream(System.IO.Stream hStream, System.IO.BinaryWriter hWriter, IFormatter hFormatter)
		{				
			bool bRet=false;
			
			return(bRet);
		}

		public override bool LoadFromStream(Tiger_Interface hInterface, System.IO.Stream hStream, System.IO.BinaryReader hReader, IFormatter hFormatter)
		{
			bool bRet=false;
			
			return(bRet);
		}

		public override void Render(PaintEventArgs hArgs)
		{
			
		}

		public override void SetPosition(int iX, int iY)
		{
			
		}

		public override void SetSize(int iX, int iY)
		{
			
		}

		public override Size GetSize()
		{
			return new Size(0,0);			
		}		

		public Interface_Element_List()
		{
		}

		#endregion
	}
}
