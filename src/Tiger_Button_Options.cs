/*
 * Holds the settings for creating a button (image, text, font, colours, position and size, margin,
 * alignment, ID, three style values and behaviour flags) and copies or persists them. The full
 * constructor and op_Assign set every field directly. SaveToStream writes a version int of 0, then
 * a formatter-serialized SaveData_V0 with the value fields, then background, font name and text
 * through Tiger_Handle_Saver, then a fixed marker int. LoadFromStream reads these in the same
 * order and returns false on an unknown version or a marker mismatch.
 */
using System;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace BrainTrainer
{
	/// <summary>
	/// Provides method to specify button creation
	/// </summary>
	internal class Tiger_Button_Options
	{
		/// <summary>
		/// The bitmap used for the buttons background
		/// </summary>
		public Image	m_hBackground;
		/// <summary>
		/// Text and font name, like the background, are not part of SaveData_V0; they are written
		/// after it through Tiger_Handle_Saver.
		/// </summary>
		public string	m_hText;
		public string	m_hFontName;
		public Color	m_xTextColour;
		public int		m_iMinFontSize;
		public int		m_iFontSize;
		public int		m_iFontSizePercent;
		public bool		m_bSizeButtonToFit;
		public int		m_iPosX;
		public int		m_iPosY;
		public int		m_iSizeX;
		public int		m_iSizeY;
		public int		m_iMargin;
		public UInt32	m_uAlign;
		public int		m_iButtonID;
		public TIGER_BUTTON_STYLE m_eRaised;
		public TIGER_BUTTON_STYLE m_eLowered;
		public TIGER_BUTTON_STYLE m_eCaptured;
		public bool		m_bRaised;
		public bool		m_bClickable;
		public bool		m_bMoveable;
		public bool		m_bAutoRaise;
		public Color	m_xColourRaised;
		public Color	m_xColourLowered;

		/// <summary>
		/// Stores each argument in the field of the same name; the U1 attributes marshal the bools
		/// as one byte when called from unmanaged code.
		/// </summary>
		public Tiger_Button_Options
		(			
			Image			hBackground,
			string			hText,
			string			hFontName,
			Color	xTextColour,
			int				iMinFontSize,
			int				iFontSize,
			int				iFontSizePercent,
			[MarshalAs(UnmanagedType.U1)] bool				bSizeButtonToFit,
			int				iPosX,
			int				iPosY,
			int				iSizeX,
			int				iSizeY,
			int				iMargin,
			UInt32			uAlign,
			int				iButtonID,
			TIGER_BUTTON_STYLE		eRaised,
			TIGER_BUTTON_STYLE		eLowered,
			TIGER_BUTTON_STYLE		eCaptured,
			[MarshalAs(UnmanagedType.U1)] bool				bRaised,
			[MarshalAs(UnmanagedType.U1)] bool				bClickable,
			[MarshalAs(UnmanagedType.U1)] bool				bMoveable, 
			[MarshalAs(UnmanagedType.U1)] bool				bAutoRaise,
			Color					xColourRaised,
			Color					xColourLowered
		)
		{
			m_hBackground = hBackground;
			m_hText = hText;
			m_hFontName = hFontName;
			m_xTextColour = xTextColour;
			m_iMinFontSize = iMinFontSize;
			m_iFontSize = iFontSize;
			m_iFontSizePercent = iFontSizePercent;
			m_bSizeButtonToFit = bSizeButtonToFit;
			m_iPosX = iPosX;
			m_iPosY = iPosY;
			m_iSizeX = iSizeX;
			m_iSizeY = iSizeY;
			m_iMargin = iMargin;
			m_uAlign = uAlign;
			m_iButtonID = iButtonID;
			m_eRaised = eRaised;
			m_eLowered = eLowered;
			m_eCaptured = eCaptured;
			m_bRaised = bRaised;
			m_bClickable = bClickable;
			m_bMoveable = bMoveable;
			m_bAutoRaise = bAutoRaise;
			m_xColourRaised = xColourRaised;
			m_xColourLowered = xColourLowered;
		}

		/// <summary>
		/// Leaves every field at its default (null references, zero, false, empty colours) until
		/// op_Assign or LoadFromStream fills it.
		/// </summary>
		public Tiger_Button_Options()
		{
		}

		/// <summary>
		/// Copies field by field, so the Image and strings are shared with xOpt rather than
		/// duplicated; a null xOpt throws at the first read.
		/// </summary>
		public void op_Assign(Tiger_Button_Options xOpt)
		{
			m_hBackground = xOpt.m_hBackground;
			m_hText = xOpt.m_hText;
			m_hFontName = xOpt.m_hFontName;
			m_xTextColour = xOpt.m_xTextColour;
			m_iMinFontSize = xOpt.m_iMinFontSize;
			m_iFontSize = xOpt.m_iFontSize;
			m_iFontSizePercent = xOpt.m_iFontSizePercent;
			m_bSizeButtonToFit = xOpt.m_bSizeButtonToFit;
			m_iPosX = xOpt.m_iPosX;
			m_iPosY = xOpt.m_iPosY;
			m_iSizeX = xOpt.m_iSizeX;
			m_iSizeY = xOpt.m_iSizeY;
			m_iMargin = xOpt.m_iMargin;
			m_uAlign = xOpt.m_uAlign;
			m_iButtonID = xOpt.m_iButtonID;
			m_eRaised = xOpt.m_eRaised;
			m_eLowered = xOpt.m_eLowered;
			m_eCaptured = xOpt.m_eCaptured;
			m_bRaised = xOpt.m_bRaised;
			m_bClickable = xOpt.m_bClickable;
			m_bMoveable = xOpt.m_bMoveable;
			m_bAutoRaise = xOpt.m_bAutoRaise;
			m_xColourRaised = xOpt.m_xColourRaised;
			m_xColourLowered = xOpt.m_xColourLowered;
		}

		/// <summary>
		/// Snapshot of the value fields written as version 0. Changing its fields changes what the
		/// formatter writes, so streams already saved as version 0 may no longer load; a new layout
		/// needs a new version number and a matching branch in LoadFromStream.
		/// </summary>
		[Serializable]
		private class SaveData_V0
		{
			public Color		m_xTextColour;
			public int			m_iMinFontSize;
			public int			m_iFontSize;
			public int			m_iFontSizePercent;
			public bool			m_bSizeButtonToFit;
			public int			m_iPosX;
			public int			m_iPosY;
			public int			m_iSizeX;
			public int			m_iSizeY;
			public int			m_iMargin;
			public UInt32		m_uAlign;
			public int			m_iButtonID;
			public TIGER_BUTTON_STYLE m_eRaised;
			public TIGER_BUTTON_STYLE m_eLowered;
			public TIGER_BUTTON_STYLE m_eCaptured;
			public bool			m_bRaised;
			public bool			m_bClickable;
			public bool			m_bMoveable;
			public bool			m_bAutoRaise;
			public Color		m_xColourRaised;
			public Color		m_xColourLowered;
		}

		/// <summary>
		/// The object is serialized using the given formatter
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool SaveToStream(Stream hStream, BinaryWriter hWriter, IFormatter hFormatter)
		{
			// Nothing below sets this to false, so this method always returns true, and failures
			// surface only as exceptions from the writer, formatter or handle saver.
			bool bReturn = true;

			/*
			 * Interface code version
			*/
			hWriter.Write((int)0);

			SaveData_V0 xData = new SaveData_V0();

			xData.m_bAutoRaise = m_bAutoRaise;
			xData.m_bClickable = m_bClickable;
			xData.m_bMoveable = m_bMoveable;
			xData.m_bRaised = m_bRaised;
			xData.m_bSizeButtonToFit = m_bSizeButtonToFit;
			xData.m_eCaptured = m_eCaptured;
			xData.m_eLowered = m_eLowered;
			xData.m_eRaised = m_eRaised;
			xData.m_iButtonID = m_iButtonID;
			xData.m_iFontSize = m_iFontSize;
			xData.m_iFontSizePercent = m_iFontSizePercent;
			xData.m_iMargin = m_iMargin;
			xData.m_iMinFontSize = m_iMinFontSize;
			xData.m_iPosX = m_iPosX;
			xData.m_iPosY = m_iPosY;
			xData.m_iSizeX = m_iSizeX;
			xData.m_iSizeY = m_iSizeY;
			xData.m_uAlign = m_uAlign;
			xData.m_xColourLowered = m_xColourLowered;
			xData.m_xColourRaised = m_xColourRaised;
			xData.m_xTextColour = m_xTextColour;
			// The version int went through hWriter and this object goes through hFormatter on
			// hStream; LoadFromStream reads them back in this same order.
			hFormatter.Serialize(hStream, xData);


			// The order background, font name, text must match the three loads in LoadFromStream,
			// which cast each result to Image or string.
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hBackground, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hFontName, hStream, hWriter, hFormatter);
			Tiger_Handle_Saver.Instance.SaveSerializableHandle(m_hText, hStream, hWriter, hFormatter);

			//Marker
			int iMarker = (int)0x467D907A;
			// Written last so the load can confirm it finished exactly at the end of this record.
			hWriter.Write(iMarker);

			return bReturn;
		}

		/// <summary>
		/// The object is serialized using the given formatter
		/// </summary>
		/// <returns></returns>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool LoadFromStream(Tiger_Interface hInterface, Stream hStream, BinaryReader hReader, IFormatter hFormatter)
		{
			bool bReturn = true;

			/*
		     * Element code version
		     */
			int iVersion = hReader.ReadInt32();
			// Version 0 is the only layout this code reads.
			if (iVersion == (int)0)
			{
				// The cast throws InvalidCastException if the formatter returns some other type.
				SaveData_V0 xData = (SaveData_V0)hFormatter.Deserialize(hStream);


				m_bAutoRaise = xData.m_bAutoRaise;
				m_bClickable = xData.m_bClickable;
				m_bMoveable = xData.m_bMoveable;
				m_bRaised = xData.m_bRaised;
				m_bSizeButtonToFit = xData.m_bSizeButtonToFit;
				m_eCaptured = xData.m_eCaptured;
				m_eLowered = xData.m_eLowered;
				m_eRaised = xData.m_eRaised;
				m_iButtonID = xData.m_iButtonID;
				m_iFontSize = xData.m_iFontSize;
				m_iFontSizePercent = xData.m_iFontSizePercent;
				m_iMargin = xData.m_iMargin;
				m_iMinFontSize = xData.m_iMinFontSize;
				m_iPosX = xData.m_iPosX;
				m_iPosY = xData.m_iPosY;
				m_iSizeX = xData.m_iSizeX;
				m_iSizeY = xData.m_iSizeY;
				m_uAlign = xData.m_uAlign;
				m_xColourLowered = xData.m_xColourLowered;
				m_xColourRaised = xData.m_xColourRaised;
				m_xTextColour = xData.m_xTextColour;

				// Same order as the save; a mismatched order would make these casts throw.
				m_hBackground = (Image)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hFontName = (string)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
				m_hText = (string)Tiger_Handle_Saver.Instance.LoadSerializableHandle(hStream, hReader, hFormatter);
			}
			else
			{
				// On an unknown version no data is read, and every field keeps its previous value.
				bReturn = false;
			}
			int iMarker = hReader.ReadInt32();
			// A mismatch still leaves the fields loaded above in place; only the return value
			// reports it.
			if(iMarker!= (int)0x467D907A)
			{
				bReturn = false;
			}

			return bReturn;
		}
	}
}
