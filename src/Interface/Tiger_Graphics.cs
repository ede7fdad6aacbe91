/*
 * Loads every image the program draws into one static array of 166 slots, and also builds gradient
 * and rounded-button bitmaps pixel by pixel. Initialise fills the array in blocks: the named
 * images first, then game-type icons from slot 20, three card sets from 35, squares from 107 and
 * cutouts from 132. The getters read from the same fixed offsets, so Initialise must succeed
 * before any of them is called. Some named images are assembled from separate colour and mask
 * files by MergeTransCol. BeginSave and BeginLoad both register every slot with Tiger_Handle_Saver
 * in the same order.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace BrainTrainer
{

class Tiger_Graphics
{
	/// <summary>
	/// The block offsets 20, 35, 107 and 132 appear as literals both in Initialise and in the
	/// getters, so a change to any block size must be made in both places.
	/// </summary>
	protected static Bitmap [] s_haxBitmaps = new Bitmap [ 166 ];

	/// <summary>
	/// The position in this list is the slot index. GetBitmap casts TIGER_IMAGE_TYPE straight to an
	/// index, so the enum order has to follow this list.
	/// </summary>
	protected static string [] s_haxImagePaths = new string [ 20 ] {
		"Images\\cat.tif",
		"Images\\cow.tif",
		"Images\\crow.tif",
		"Images\\sheep.tif",
		"Images\\cat_outline.tif",
		"Images\\cow_outline.tif",
		"Images\\crow_outline.tif",
		"Images\\sheep_outline.jpg",
		"Images\\tick.jpg",
		"Images\\cross.tif",
		"Images\\field_background.jpg",
		"Images\\field_background_2.jpg",
		"Images\\cow_2.tif",
		"Images\\target.tif",
		"Images\\card_reverse.jpg",
		"Images\\card.jpg",
		"Images\\ball.tif",
		"Images\\arrow_down.tif",
		"Images\\arrow_none.tif",
		"Images\\arrow_up.tif",
	};

	/// <summary>
	/// Matches s_haxImagePaths index by index. True means the image is built from a "_trans" file
	/// and a "_col" file next to the listed stem, so for those entries the listed extension is
	/// never used.
	/// </summary>
	protected static bool [] s_habTransEncoding = new bool [ 20 ] {
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		true,
		false,
		false,
		true,
		false,
		false,
		false,
		true,
		true,
		true,
		true,
	};

	/// <summary>
	/// Returns false at the first image that cannot be loaded, which leaves the later slots
	/// unfilled.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	public static bool Initialise()
	{
		for ( int iIndex = 0; iIndex < s_haxImagePaths.Length; iIndex++ )
		{
			Bitmap hBitmap;

			if ( s_habTransEncoding [ iIndex ] )
			{
				// For example, "Images\\cat.tif" splits into "Images\\cat" and "tif". Only the
				// stem is used, and a path with more than two dots is rejected.
				var arhSubs = s_haxImagePaths [ iIndex ].Split(new char [ 1 ] { '.' });

				if ( arhSubs.Length < 2 || arhSubs.Length > 3 )
				{
					return false;
				}

				arhSubs[ 0 ] = Tiger_IO.AppendDataPath(arhSubs[ 0 ]);

				// The jpg variant is tried first, and the bmp is loaded only if the jpg did not
				// load.
				var hTrans = TryCreate(Tiger_IO.ToSafePathReadNoExistOK(string.Format("{0}_trans.jpg", arhSubs[ 0 ], arhSubs[ 1 ])));
				if ( hTrans == null )
				{
					hTrans = TryCreate(Tiger_IO.ToSafePathRead(string.Format("{0}_trans.bmp", arhSubs[ 0 ], arhSubs[ 1 ])));
				}

				var hCol = TryCreate(Tiger_IO.ToSafePathReadNoExistOK(string.Format("{0}_col.jpg", arhSubs[ 0 ], arhSubs[ 1 ])));
				if ( hCol == null )
				{
					hCol = TryCreate(Tiger_IO.ToSafePathRead(string.Format("{0}_col.bmp", arhSubs[ 0 ], arhSubs[ 1 ])));
				}

				// A missing mask or colour half aborts the whole load rather than storing a
				// partial image.
				if ( hTrans == null || hCol == null )
				{
					return false;
				}

				s_haxBitmaps[ iIndex ] = MergeTransCol(hTrans, hCol);
			}
			else
			{
				hBitmap = TryCreate(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(s_haxImagePaths[ iIndex ])));

				if ( hBitmap == null )
				{
					return false;
				}

				s_haxBitmaps[ iIndex ] = hBitmap;
			}
		}

		// Game-type icon files are numbered from 01, so type index i reads "Images\\gt\\" plus
		// i+1. The TGT_BALLS slot is set to null, so GetGameTypeBitmap returns null for that type.
		int iOffset = 20;
		{
			for ( int iIndex = 0; iIndex < (int)TIGER_GAME_TYPE.TGT_MAX; iIndex++ )
			{
				if ( iIndex == (int)TIGER_GAME_TYPE.TGT_BALLS )
				{
					s_haxBitmaps[ iIndex + iOffset ] = null;
				}
				else
				{
					Bitmap hBitmap = TryCreate(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(string.Format("Images\\gt\\{0:D2}.jpg", iIndex + 1))));

					if ( hBitmap == null )
					{
						return false;
					}

					s_haxBitmaps[ iIndex + iOffset ] = hBitmap;
				}
			}
		}

		iOffset = 35;
		// Card c of set s goes to slot 35 + s*24 + c, with both counted from zero. For example,
		// iSet 1 and iCard 4 (file Set2\\05.jpg) land in slot 63, the same slot GetCardFromSet
		// computes.
		for ( int iSet = 0; iSet < 3; iSet++ )
		{
			for ( int iCard = 0; iCard < 24; iCard++ )
			{
				Bitmap hBitmap = TryCreate(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(string.Format("Images\\Set{0}\\{1:D2}.jpg", iSet + 1, iCard + 1))));

				if ( hBitmap == null )
				{
					return false;
				}

				s_haxBitmaps[ iOffset + ( iSet * 24 ) + iCard ] = hBitmap;
			}
		}

		// This evaluates to 107. Square files are named from 0 with no zero padding, unlike the
		// other numbered blocks.
		iOffset = 35 + ( 3 * 24 );
		for ( int iIndex = 0; iIndex < 25; iIndex++ )
		{
			Bitmap hBitmap = TryCreate(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(string.Format("Images\\Squares\\{0}.jpg", iIndex))));

			if ( hBitmap == null )
			{
				return false;
			}

			s_haxBitmaps[ iOffset + iIndex ] = hBitmap;
		}

		// This evaluates to 132. Each cutout tries a jpg first and falls back to a tif.
		iOffset = 35 + ( 3 * 24 ) + 25;
		for ( int iIndex = 0; iIndex < 33; iIndex++ )
		{
			Bitmap hBitmap;

			hBitmap = TryCreate(Tiger_IO.ToSafePathReadNoExistOK(Tiger_IO.AppendDataPath(string.Format("Images\\Cutouts\\{0:D2}.jpg", iIndex + 1))));
			if ( hBitmap == null )
			{
				hBitmap = TryCreate(Tiger_IO.ToSafePathRead(Tiger_IO.AppendDataPath(string.Format("Images\\Cutouts\\{0:D2}.tif", iIndex + 1))));

				if ( hBitmap == null )
				{
					return false;
				}
			}

			s_haxBitmaps[ iOffset + iIndex ] = hBitmap;
		}

		return true;
	}

	/// <summary>
	/// Produces a diagonal blend from xCol1 at the top-left corner to xCol2 at the bottom-right,
	/// using fixed-point weights and a random dither on each channel.
	/// </summary>
	public static Bitmap MakeGradient(int iWidth, int iHeight, Color xCol1, Color xCol2)
	{
		Bitmap hBitmap = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
		var hRandom = new Random();

		// 0xFFFF divided by the largest x+y value gives a step that, after the shift by 8, maps
		// x+y onto a weight of 0 to about 255. For example, at 100x100 the step is 65535/198 =
		// 330, and the corner gives 330*198 >> 8 = 255.
		var iFixedInvTotalDiagLength = 0xFFFF / ( ( iWidth + iHeight ) - 2 );
		int A1 = xCol1.A;
		int R1 = xCol1.R;
		int G1 = xCol1.G;
		int B1 = xCol1.B;
		int A2 = xCol2.A;
		int R2 = xCol2.R;
		int G2 = xCol2.G;
		int B2 = xCol2.B;
		for ( int iY = 0; iY < iHeight; iY++ )
		{
			for ( int iX = 0; iX < iWidth; iX++ )
			{
				int iBlendAmount = ( iFixedInvTotalDiagLength * ( iX + iY ) ) >> 8;

				// Each channel is a weighted sum on a 256 scale plus a random offset from -128 to
				// 126, shifted down by 8. The offset dithers the rounding but can push a result
				// past 0 or 255, hence the clamps below.
				int iA = ( ( A2 * iBlendAmount ) + ( A1 * ( 256 - iBlendAmount ) ) + hRandom.Next(-128, 127) ) >> 8;
				int iR = ( ( R2 * iBlendAmount ) + ( R1 * ( 256 - iBlendAmount ) ) + hRandom.Next(-128, 127) ) >> 8;
				int iG = ( ( G2 * iBlendAmount ) + ( G1 * ( 256 - iBlendAmount ) ) + hRandom.Next(-128, 127) ) >> 8;
				int iB = ( ( B2 * iBlendAmount ) + ( B1 * ( 256 - iBlendAmount ) ) + hRandom.Next(-128, 127) ) >> 8;

				if ( iB < 0 )
				{
					iB = 0;
				}
				else if ( iB > 0xFF )
				{
					iB = 0xFF;
				}

				if ( iG < 0 )
				{
					iG = 0;
				}
				else if ( iG > 0xFF )
				{
					iG = 0xFF;
				}

				if ( iR < 0 )
				{
					iR = 0;
				}
				else if ( iR > 0xFF )
				{
					iR = 0xFF;
				}

				if ( iA < 0 )
				{
					iA = 0;
				}
				else if ( iA > 0xFF )
				{
					iA = 0xFF;
				}

				var hColor = Color.FromArgb(iA, iR, iG, iB);

				hBitmap.SetPixel(iX, iY, hColor);
			}
		}

		return hBitmap;
	}

	/// <summary>
	/// Returns three bitmaps of the same size: the plain button, one blended 70/30 toward a fixed
	/// colour and one blended 60/40 toward another. Each variant keeps the plain pixel's alpha, so
	/// transparent corners stay transparent.
	/// </summary>
	public static Bitmap [] MakeButtonBitmaps(int iWidth, int iHeight, Color xHighlight, Color xStandard, Color xDark, Color xShadow)
	{
		int iSquareSize = ( iWidth > iHeight ) ? ( iHeight ) : ( iWidth );

		// The corner radius is a quarter of the shorter side. For example, a 120x40 button gets a
		// radius of 10.
		int iCurveRadius = iSquareSize * 25 / 100;

		Bitmap [] ahBitmaps = new Bitmap [ 3 ];
		ahBitmaps[ 0 ] = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
		ahBitmaps[ 1 ] = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);
		ahBitmaps[ 2 ] = new Bitmap(iWidth, iHeight, PixelFormat.Format32bppArgb);

		for ( var iY = 0; iY < iHeight; iY++ )
		{
			for ( var iX = 0; iX < iWidth; iX++ )
			{
				var hColorNormal = GetButtonColour(iX, iY, iWidth, iHeight, iCurveRadius, 1.0f, xHighlight, xStandard, xDark, xShadow);
				ahBitmaps[ 0 ].SetPixel(iX, iY, hColorNormal);

				{
					// A fixed colour given as a packed ARGB int. Only its red, green and blue are
					// read.
					var xGoldAddition = Color.FromArgb(-8388737);

					float v = 0.7f;

					int newRed = (int)(((double)hColorNormal.R * v) + ((float)xGoldAddition.R * (1.0 - v)));
					int newGreen = (int)(((double)hColorNormal.G * v) + ((float)xGoldAddition.G * (1.0 - v)));
					int newBlue = (int)(((double)hColorNormal.B * v) + ((float)xGoldAddition.B * (1.0 - v)));

					if ( newRed > 0xff )
						newRed = 0xff;
					if ( newGreen > 0xff )
						newGreen = 0xff;
					if ( newBlue > 0xff )
						newBlue = 0xff;

					var xGoldSelected = Color.FromArgb(hColorNormal.A, newRed, newGreen, newBlue);

					ahBitmaps[ 1 ].SetPixel(iX, iY, xGoldSelected);
				}

				{
					var xSilverAddition = Color.FromArgb(-12632257);

					float v = 0.6f;

					int newRed = (int)(((double)hColorNormal.R * v) + ((float)xSilverAddition.R * (1.0 - v)));
					int newGreen = (int)(((double)hColorNormal.G * v) + ((float)xSilverAddition.G * (1.0 - v)));
					int newBlue = (int)(((double)hColorNormal.B * v) + ((float)xSilverAddition.B * (1.0 - v)));

					if ( newRed > 0xff )
						newRed = 0xff;
					if ( newGreen > 0xff )
						newGreen = 0xff;
					if ( newBlue > 0xff )
						newBlue = 0xff;

					var xSilverSelected = Color.FromArgb(hColorNormal.A, newRed, newGreen, newBlue);

					ahBitmaps[ 2 ].SetPixel(iX, iY, xSilverSelected);
				}
			}
		}

		return ahBitmaps;
	}

	public static Bitmap GetBitmap(TIGER_IMAGE_TYPE eType)
	{
		var hBitmap = s_haxBitmaps[ (int) eType ];
		return hBitmap;
	}

	public static Bitmap GetGameTypeBitmap(TIGER_GAME_TYPE eType)
	{
		var hBitmap = s_haxBitmaps[ ( int ) eType + 20 ];
		return hBitmap;
	}

	public static Bitmap GetCardFromSet(int iSet, int iCard)
	{
		var hBitmap = s_haxBitmaps[ 35 + ( iSet * 24 ) + iCard ];
		return hBitmap;
	}

	public static Bitmap GetSquareImage(int iIndex)
	{
		var hBitmap = s_haxBitmaps[ 107 + iIndex ];
		return hBitmap;
	}

	public static Bitmap GetCutoutImage(int iIndex)
	{
		var hBitmap = s_haxBitmaps[ 132 + iIndex ];
		return hBitmap;
	}

	public static void BeginSave()
	{
		AddImageHandlesToSaver();
	}

	public static void BeginLoad()
	{
		AddImageHandlesToSaver();
	}

	/// <summary>
	/// Decides whether a pixel lies inside a rounded rectangle and how far it is from the nearest
	/// edge. Pixels within one unit of the edge get xDark, inner pixels are shaded by their
	/// vertical position, and outside pixels are transparent.
	/// </summary>
	protected static Color GetButtonColour(int iPosX, int iPosY, int iWidth, int iHeight, int iCurveRadius, float fBlendDistance, Color xHighlight, Color xStandard, Color xDark, Color xShadow)
	{
		bool bInside = true;

		float fClosestToEdge = 0.0f;

		// Each corner value is the pixel's distance to that corner's arc centre minus the radius,
		// which is negative inside the arc. With radius 10, pixel (0,0) gives sqrt(200)-10 ≈ 4.14,
		// so it is outside, and pixel (10,10) gives -10.
		var fDistanceFromTopLeft     = (float)( Math.Sqrt( (float)( ( iCurveRadius - iPosX ) * ( iCurveRadius - iPosX ) + ( iCurveRadius - iPosY ) * ( iCurveRadius - iPosY ) ) ) - (float)iCurveRadius );
		var fDistanceFromBottomLeft  = (float)( Math.Sqrt( (float)( ( iCurveRadius - iPosX ) * ( iCurveRadius - iPosX ) + ( iPosY + iCurveRadius - iHeight ) * ( iPosY + iCurveRadius - iHeight ) ) ) - (float)iCurveRadius );
		var fDistanceFromBottomRight = (float)( Math.Sqrt( (float)( ( iPosX + iCurveRadius - iWidth ) * ( iPosX + iCurveRadius - iWidth ) + ( iPosY + iCurveRadius - iHeight ) * ( iPosY + iCurveRadius - iHeight ) ) ) - (float)iCurveRadius );
		var fDistanceFromTopRight    = (float)( Math.Sqrt( (float)( ( iPosX + iCurveRadius - iWidth ) * ( iPosX + iCurveRadius - iWidth ) + ( iCurveRadius - iPosY ) * ( iCurveRadius - iPosY ) ) ) - (float)iCurveRadius );

		int iDistFromLeft   = Math.Abs(iPosX);
		int iDistFromTop    = Math.Abs(iPosY);
		int iDistFromRight  = Math.Abs(iWidth - ( iPosX + 1 ));
		int iDistFromBottom = Math.Abs(iHeight - ( iPosY + 1 ));

		// Outside the four corner squares, the edge distance is the smallest of the four straight
		// distances. The corner branches below replace it with the arc distance.
		if ( ( iPosX >= iCurveRadius ) && ( iPosX < ( iWidth - iCurveRadius ) ) || ( iPosY >= iCurveRadius ) && ( iPosY < ( iHeight - iCurveRadius ) ) )
		{
			int iDistFromWidthDim = ( iDistFromLeft < iDistFromTop ) ? ( iDistFromLeft ) : ( iDistFromTop );
			int iDistFromHeightDim = ( iDistFromRight < iDistFromBottom ) ? ( iDistFromRight ) : ( iDistFromBottom );

			fClosestToEdge = ( iDistFromWidthDim < iDistFromHeightDim ) ? ( iDistFromWidthDim ) : ( iDistFromHeightDim );
		}

		if ( ( iPosX < iCurveRadius ) && ( iPosY < iCurveRadius ) )
		{
			fClosestToEdge = -fDistanceFromTopLeft;

			if ( fDistanceFromTopLeft >= 0.0f )
			{
				bInside = false;
			}
		}
		else if ( ( iPosX < iCurveRadius ) && ( iPosY >= ( iHeight - iCurveRadius ) ) )
		{
			fClosestToEdge = -fDistanceFromBottomLeft;

			if ( fDistanceFromBottomLeft >= 0.0f )
			{
				bInside = false;
			}
		}
		else if ( ( iPosX >= ( iWidth - iCurveRadius ) ) && ( iPosY >= ( iHeight - iCurveRadius ) ) )
		{
			fClosestToEdge = -fDistanceFromBottomRight;

			if ( fDistanceFromBottomRight >= 0.0f )
			{
				bInside = false;
			}
		}
		else if ( ( iPosX >= ( iWidth - iCurveRadius ) ) && ( iPosY < iCurveRadius ) )
		{
			fClosestToEdge = -fDistanceFromTopRight;

			if ( fDistanceFromTopRight >= 0.0f )
			{
				bInside = false;
			}
		}
		else
		{
			if ( ( iPosX < 0 ) || ( iPosX >= iWidth ) || ( iPosY < 0 ) || ( iPosY >= iHeight ) )
			{
				bInside = false;
			}
		}

		Color xColor;

		if ( bInside )
		{
			// Below 1 means the outermost ring of pixels, which is drawn in xDark as the border.
			if ( fClosestToEdge < (float)1 )
			{
				xColor = xDark;
			}
			else
			{
				if ( iDistFromTop < iDistFromBottom )
				{
					// In the upper half the colour fades from highlight toward standard. For
					// example, with height 40 and row 10 the weight is 9/38 ≈ 0.24, so the pixel
					// is about 76% highlight.
					float fLerp = ( iDistFromTop - 1 ) / ( iHeight - 2.0f );

					if ( fLerp < 0.0f )
					   fLerp = 0.0f;
					else if ( fLerp > 1.0f )
					   fLerp = 1.0f;

					int iRed = (int)( ( (float)xHighlight.R * (1.0f - fLerp) ) + ( (float)xStandard.R * fLerp ) );
					int iGreen = (int)( ( (float)xHighlight.G * (1.0f - fLerp) ) + ( (float)xStandard.G * fLerp ) );
					int iBlue = (int)( ( (float)xHighlight.B * (1.0f - fLerp) ) + ( (float)xStandard.B * fLerp ) );

					if ( iRed > 255 )
						iRed = 255;
					if ( iGreen > 255 )
						iGreen = 255;
					if ( iBlue > 255 )
						iBlue = 255;

					xColor = Color.FromArgb(0xff, iRed, iGreen, iBlue);
				}
				else
				{
					// In the lower half the blend goes from standard back toward highlight. For
					// example, with height 40, row 30 gives 28/36 - 0.5 ≈ 0.28, and the last row
					// reaches only about 0.53.
					float fLerp = ( ( iDistFromTop - 2 ) / ( ( iHeight - 2 ) - 2.0f ) ) - 0.5f;

					if ( fLerp < 0.0f )
					   fLerp = 0.0f;
					else if ( fLerp > 1.0f )
					   fLerp = 1.0f;

					int iRed = (int)( ( (float)xStandard.R * (1.0f - fLerp) ) + ( (float)xHighlight.R * fLerp ) );
					int iGreen = (int)( ( (float)xStandard.G * (1.0f - fLerp) ) + ( (float)xHighlight.G * fLerp ) );
					int iBlue = (int)( ( (float)xStandard.B * (1.0f - fLerp) ) + ( (float)xHighlight.B * fLerp ) );

					if ( iRed > 255 )
						iRed = 255;
					if ( iGreen > 255 )
						iGreen = 255;
					if ( iBlue > 255 )
						iBlue = 255;

					xColor = Color.FromArgb(0xff, iRed, iGreen, iBlue);
				}
			}
		}
		else
		{
			// An all-zero ARGB value is fully transparent.
			xColor = Color.FromArgb(0);
		}

		return xColor;
	}

	/// <summary>
	/// Any exception from the Bitmap constructor, such as a missing or unreadable file, becomes
	/// null, which every caller in Initialise treats as a load failure.
	/// </summary>
	protected static Bitmap TryCreate(string hPath)
	{
		Bitmap hBitmap = null;
		try
		{
			hBitmap = new Bitmap(hPath);
		}
		catch ( Exception )
		{
			hBitmap = null;
		}

		return hBitmap;
	}

	/// <summary>
	/// The output takes the mask's size. Each pixel copies its colour from the nearest-neighbour
	/// scaled position in hCol and sets its alpha to 255 minus a byte of the mask.
	/// </summary>
	protected static Bitmap MergeTransCol(Bitmap hTrans, Bitmap hCol)
	{
		Bitmap hNewBitmap = new Bitmap(hTrans.Width, hTrans.Height, PixelFormat.Format32bppArgb);

		Bitmap hColRec = hCol;

		{
			Rectangle rect = new Rectangle(0, 0, hColRec.Width, hColRec.Height);
			BitmapData bmpDataCol = hColRec.LockBits(rect, ImageLockMode.ReadOnly, hColRec.PixelFormat);

			Rectangle rect2 = new Rectangle(0, 0, hTrans.Width, hTrans.Height);
			BitmapData bmpDataTrans = hTrans.LockBits(rect2, ImageLockMode.ReadOnly, hTrans.PixelFormat);

			Rectangle rect3 = new Rectangle(0, 0, hTrans.Width, hTrans.Height);
			BitmapData bmpDataNew = hNewBitmap.LockBits(rect3, ImageLockMode.WriteOnly, hNewBitmap.PixelFormat);

			int iColWidth = hCol.Width;
			int iColHeight = hCol.Height;
			int iTransWidth = hTrans.Width;
			int iTransHeight = hTrans.Height;

			IntPtr hColPtr = bmpDataCol.Scan0;
			IntPtr hTransPtr = bmpDataTrans.Scan0;
			IntPtr hNewPtr = bmpDataNew.Scan0;

			int iBytesCol = bmpDataCol.Stride * bmpDataCol.Height;
			int iBytesTrans = bmpDataTrans.Stride * bmpDataTrans.Height;
			int iBytesNew = bmpDataNew.Stride * bmpDataNew.Height;

			byte[] ahColValues = new byte[ iBytesCol ];
			byte[] ahTransValues = new byte[ iBytesTrans ];
			byte[] ahNewValues = new byte[ iBytesNew ];

			System.Runtime.InteropServices.Marshal.Copy(hColPtr, ahColValues, 0, iBytesCol);
			System.Runtime.InteropServices.Marshal.Copy(hTransPtr, ahTransValues, 0, iBytesTrans);

			for ( int iRow = 0; iRow < iTransHeight; iRow++ )
			{
				// Scales the row into the colour image. For example, a 200-row mask over a 100-row
				// colour image maps mask row 51 to colour row 25.
				int iRowAdjCol = ( ( ( iRow * iColHeight ) / iTransHeight ) * bmpDataCol.Stride );
				int iRowAdjTrans = ( iRow * bmpDataTrans.Stride );
				int iRowAdjNew = ( iRow * bmpDataNew.Stride );

				int iColPos = iRowAdjNew;

				// The +1 and the step of 3 below read the middle byte of each 3-byte mask pixel.
				int iTransPos = iRowAdjTrans + 1;

				for ( int iCol = 0; iCol < iTransWidth; iCol++ )
				{
					int iAdjCol = iRowAdjCol + ( ( ( iCol * iColWidth ) / iTransWidth ) * 3 );

					// Three bytes per colour pixel are copied unchanged into the first three bytes
					// of each 4-byte output pixel, which Format32bppArgb stores in blue, green,
					// red, alpha order.
					ahNewValues[ iColPos++ ] = ahColValues[ iAdjCol     ];
					ahNewValues[ iColPos++ ] = ahColValues[ iAdjCol + 1 ];
					ahNewValues[ iColPos++ ] = ahColValues[ iAdjCol + 2 ];

					// A black mask pixel becomes fully opaque, and a white one becomes fully
					// transparent.
					ahNewValues[ iColPos++ ] = (byte)( 255 - ahTransValues[ iTransPos ] );

					iTransPos += 3;
				}
			}

			// Copy the RGB values back to the bitmap
			System.Runtime.InteropServices.Marshal.Copy(ahNewValues, 0, hNewPtr, iBytesNew);

			// Unlock the bits.
			hNewBitmap.UnlockBits(bmpDataNew);

			hTrans.UnlockBits(bmpDataTrans);
			hColRec.UnlockBits(bmpDataCol);
		}

		return hNewBitmap;
	}

	/// <summary>
	/// Registers all 166 slots in index order, so the save and load paths register the same
	/// sequence.
	/// </summary>
	protected static void AddImageHandlesToSaver()
	{
		for ( int iIndex = 0; iIndex < 166; iIndex++ )
		{
			Tiger_Handle_Saver.Instance.AddSerializableHandle(s_haxBitmaps[ iIndex ]);
		}
	}
}

}
