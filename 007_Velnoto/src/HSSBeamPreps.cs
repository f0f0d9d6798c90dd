/*
 * Reads HSS beam preparation settings from a JSON component object and applies them to the
 * connection's hollow filler beam. It can cut off the beam's end at a setback past the main
 * member, cut slots through its walls, and weld those slot edges to a plate. The constructor
 * stores the setback, the slope-cut rule, the top and bottom slots and their welds. CutOffHSSBeam
 * computes pRefPoint and pCenterCutoff and inserts the cutting fitting. DoSlots builds every slot
 * from those two points, so it must run after CutOffHSSBeam; before that, both points are still
 * null.
 */
using System;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using T3D = Tekla.Structures.Geometry3d;
using Velnoto.json;
using Log = Velnoto.Log;
using _System = System;
using System.Linq;
using System.Globalization;

namespace Velnoto
{
	public class HSSBeamPreps
	{
        /// <summary>
        /// Distance from pRefPoint to the cutoff plane, measured in units of the filler's
        /// OutVector.
        /// </summary>
        public double dSetback;

		/// <summary>
		/// Stays -1 until the constructor reads "id"; it is passed to LogError if the cutoff
		/// fitting fails.
		/// </summary>
		private int iId = -1;
		private SlopedBehavior eSlopeCut;
		private Slot cTopSlot;
		private Slot cBottomSlot;
		private Slot cRightSlot;
		private Slot cLeftSlot;
		private QWeld cTopWeld;
		private QWeld cBottomWeld;
		private Connection cConnection;
		/// <summary>
		/// Null until CutOffHSSBeam runs; it is the origin of the cut plane and the anchor for the
		/// top and bottom slots.
		/// </summary>
		public T3D.Point pCenterCutoff;
		private T3D.Point pRefPoint;

		/// <summary>
		/// Logs an error and throws VelnotoException when the JSON is null or not an object, so a
		/// half-built instance is never returned.
		/// </summary>
		public HSSBeamPreps(Connection conn, JsonNamedValue jHSSBeamPrepsObj)
		{
			cConnection = conn;
			
			if (jHSSBeamPrepsObj == null || jHSSBeamPrepsObj.Type != JValueType.jobject)
			{
				string message = String.Format(CultureInfo.InvariantCulture, "Beam preps object improperly formatted in component.");
				cConnection.LogError(message, Log.ErrLevel.Error, Log.PartType.BeamPrep, -1);
				throw new VelnotoException();
			}
			
			iId = jHSSBeamPrepsObj.GetInt("id");
			dSetback = jHSSBeamPrepsObj.GetDouble("setback");

			// The comparison is exact and case-sensitive: a missing value or any other text falls
			// back to SquareToMain.
			string sSlope = jHSSBeamPrepsObj.GetString("slope_cut");
			if (sSlope == "SquareToFiller")
				eSlopeCut = SlopedBehavior.SquareToFiller;
			else
				eSlopeCut = SlopedBehavior.SquareToMain;

			// A slot is built only when the value is a JSON object; anything else leaves the slot
			// null, and DoSlots then skips it.
			JsonNamedValue jSlot = jHSSBeamPrepsObj.GetNamedValue( "top_slot_id" );
			if (jSlot != null && jSlot.Type == JValueType.jobject)
			{
				cTopSlot = new Slot(jSlot);
			}

			jSlot = jHSSBeamPrepsObj.GetNamedValue("bottom_slot_id");
			if (jSlot != null && jSlot.Type == JValueType.jobject)
			{
				cBottomSlot = new Slot(jSlot);
			}
			
			// A weld, unlike a slot, is built whenever the key is present, whatever the value's
			// type.
			JsonNamedValue jWeld = jHSSBeamPrepsObj.GetNamedValue("top_slot_weld_id");
			if (jWeld != null)
			{
				cTopWeld = new QWeld(jWeld);
				cTopWeld.ClearSecondWeld();
			}

			jWeld = jHSSBeamPrepsObj.GetNamedValue("bottom_slot_weld_id");
			if (jWeld != null)
			{
				cBottomWeld = new QWeld(jWeld);
				cBottomWeld.ClearSecondWeld();
			}
		}

		public void CutOffHSSBeam()
		{
			// Default plane choice, kept when there is no gusset column connection or its type
			// text matches neither case below.
			ConnType eColConnType = ConnType.ColumnWeb;
			JsonNamedValue jGussetConnectionJsonObj = cConnection.jConnObj.GetNamedValue("gusset_id");
			
			if (jGussetConnectionJsonObj != null)
			{
				JsonNamedValue colConnObj = jGussetConnectionJsonObj.GetNamedValue("column_conn");
				if (colConnObj != null)
				{
					string sGussetConnectionType = colConnObj.GetString("type");
					// Matched by substring, and "Column Flange" is tested first, so a type naming
					// both ends up as ColumnFlange.
					if (sGussetConnectionType.Contains("Column Flange"))
						eColConnType = ConnType.ColumnFlange;
					else if (sGussetConnectionType.Contains("Column Web"))
						eColConnType = ConnType.ColumnWeb;
				}
			}

			// An end plate overrides any gusset-derived choice with the connection's own type.
			if (cConnection.jConnObj.GetNamedValue("end_plate_id") != null)
			{
				eColConnType = cConnection.eConnectionType;
			}

			T3D.GeometricPlane gpIntersectionPlane = cConnection.GetIntersectionPlane(cConnection.mainBeam, cConnection.fillerBeam.OutVector, eColConnType);
			// The reference point is where the filler centerline pierces the main member's
			// connection plane.
			pRefPoint = T3D.Intersection.LineToPlane(cConnection.fillerBeam.CenterLine, gpIntersectionPlane);
			Fitting cFitting = new Fitting();
			cFitting.Plane = new Plane();
			// Shifts the reference point along OutVector by dSetback; with a unit OutVector and a
			// setback of 12, the cut sits 12 beyond pRefPoint.
			pCenterCutoff = pRefPoint + (T3D.Point)(cConnection.fillerBeam.OutVector * dSetback);
			cFitting.Plane.Origin = pCenterCutoff;

			// SquareToMain orients the cut plane with the main member's up and right axes;
			// SquareToFiller uses the filler's own axes, giving a cut square to the filler.
			// Multiplying by 500 changes only the axes' length, not the plane they span.
			if (eSlopeCut == SlopedBehavior.SquareToMain)
			{
				cFitting.Plane.AxisY = cConnection.UpMain * 500;
				cFitting.Plane.AxisX = cConnection.RightOnMain * 500;
			}
			else
			{
				cFitting.Plane.AxisY = cConnection.fillerBeam.UpVector * 500;
				cFitting.Plane.AxisX = cConnection.fillerBeam.RightVector * 500;
			}

			// Making the filler the father makes the fitting trim the filler rather than the main
			// beam.
			cFitting.Father = cConnection.fillerBeam.Part;
			// On failure the error is logged with iId and VelnotoException is thrown, so nothing
			// after the cutoff runs.
			if (!cFitting.Insert())
			{
				string message = String.Format(CultureInfo.InvariantCulture, "Could not Insert() Fitting to cut off beam in CutOffHSSBeam.");
				cConnection.LogError(message, Log.ErrLevel.Error, Log.PartType.HSSBeamPrep, iId);
				throw new VelnotoException();
			}
		}

		/// <summary>
		/// The plate is used only as the second part of each slot weld; the slots themselves are
		/// cut into the filler part.
		/// </summary>
		public void DoSlots (ContourPlate plate)
		{
			T3D.Vector vOutDirection, vSideDirection;
			double dHalfX, dHalfY;
			
			// Compares the global Y components of the filler's up and right axes to decide which
			// axis serves as the slot "out" direction.
			double dFillerUpYDot = cConnection.fillerBeam.UpVector.Y;
			double dFillerRightYDot = cConnection.fillerBeam.RightVector.Y;

			// The axis with the larger absolute Y becomes vOutDirection, flipped if needed so its
			// Y is positive. dHalfY is the half depth along that axis and dHalfX the half depth
			// across it. For example, if UpVector.Y = -1 and RightVector.Y = 0, this branch gives
			// vOutDirection = -Up, vSideDirection = -Right and dHalfY = half the beam height.
			if (Math.Abs(dFillerUpYDot) >= Math.Abs(dFillerRightYDot))
			{
				dHalfX = 0.5 * cConnection.fillerBeam.BeamWidth;
				dHalfY = 0.5 * cConnection.fillerBeam.BeamHeight;
				if (dFillerUpYDot > 0.0)
				{
					vOutDirection = cConnection.fillerBeam.UpVector;
					vSideDirection = cConnection.fillerBeam.RightVector;
				} 
				else
				{
					vOutDirection = -1 * cConnection.fillerBeam.UpVector;
					vSideDirection = -1 * cConnection.fillerBeam.RightVector;
				}
			}
			else
			{
				dHalfX = 0.5 * cConnection.fillerBeam.BeamHeight;
				dHalfY = 0.5 * cConnection.fillerBeam.BeamWidth;
				if (dFillerRightYDot > 0.0)
				{
					vOutDirection = cConnection.fillerBeam.RightVector;
					// Pairing Right with -Up keeps the same turning sense as the pair (Up, Right)
					// in the first branch.
					vSideDirection = -1 * cConnection.fillerBeam.UpVector;
				}
				else
				{
					vOutDirection = -1 * cConnection.fillerBeam.RightVector;
					vSideDirection = cConnection.fillerBeam.UpVector;
				}
			}

			/* Top slot first */
			if (cTopSlot != null)
			{
				T3D.Point pOutCornerTopOfTopSlot, pCornerTopOfTopSlot, pCornerTopOfTopSlotAfterCutoff, pOutCornerTopOfTopSlotAfterCutoff;
				
				// Starts at the cutoff center, moves out to mid-thickness of the top wall and half
				// a slot width to one side. With a height of 200, a wall of 10 and a slot width of
				// 20, that is 95 out and 10 sideways. The remaining corners extend dLength along
				// OutVector and dWidth across.
				pOutCornerTopOfTopSlot = pCenterCutoff + (T3D.Point)(vOutDirection * (dHalfY - cConnection.fillerBeam.WallThickness * 0.5)) + (T3D.Point)(vSideDirection * (cTopSlot.dWidth * 0.5));
				pCornerTopOfTopSlotAfterCutoff = pOutCornerTopOfTopSlot + (T3D.Point)(cConnection.fillerBeam.OutVector * cTopSlot.dLength);
				pOutCornerTopOfTopSlotAfterCutoff = pCornerTopOfTopSlotAfterCutoff + (T3D.Point)(vSideDirection * (-1 * cTopSlot.dWidth));
				pCornerTopOfTopSlot = pOutCornerTopOfTopSlot + (T3D.Point)(vSideDirection * -cTopSlot.dWidth);
				
				// Only the two corners away from the cutoff plane (points 2 and 3) get the dRadius
				// rounding; the two on the cut plane have no chamfer.
				Chamfer cSlotFilletChamfer = new Chamfer(cTopSlot.dRadius, cTopSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
				Contour cSlotContour = new Contour();
				ContourPoint cPoint1 = new ContourPoint (pOutCornerTopOfTopSlot, null);
				ContourPoint cPoint2 = new ContourPoint (pCornerTopOfTopSlotAfterCutoff, cSlotFilletChamfer);
				ContourPoint cPoint3 = new ContourPoint (pOutCornerTopOfTopSlotAfterCutoff, cSlotFilletChamfer);
				ContourPoint cPoint4 = new ContourPoint (pCornerTopOfTopSlot, null);
				cSlotContour.AddContourPoint(cPoint4);
				cSlotContour.AddContourPoint(cPoint3);
				cSlotContour.AddContourPoint(cPoint2);
				cSlotContour.AddContourPoint(cPoint1);

				VelnotoConnUtils.CutContourPart(cConnection.fillerBeam.Part, cSlotContour, cConnection.fillerBeam.WallThickness + 2);

					/* Top of top slot weld */
				if (cTopWeld != null)
				{
					T3D.Point pOutCornerWeldStart;
					// The weld line sits half a wall thickness further out than the slot contour,
					// on the outer face of the top wall.
					pOutCornerWeldStart = pOutCornerTopOfTopSlot + (T3D.Point)(vOutDirection * (cConnection.fillerBeam.WallThickness * 0.5));
									
					// The first weld runs along one slot edge from the cutoff plane for the weld's
					// dLength.
					T3D.LineSegment lsTopOfTopSlotWeld = new T3D.LineSegment(pOutCornerWeldStart, pOutCornerWeldStart + (T3D.Point)(cConnection.fillerBeam.OutVector * cTopWeld.dLength));
					cTopWeld.WeldPlateNoPrep(cConnection.fillerBeam.Part, plate, lsTopOfTopSlotWeld);

					/* Bottom of top slot weld */
					T3D.Point pBottomWeldStart = pOutCornerWeldStart + (T3D.Point)(vSideDirection * -cTopSlot.dWidth);
					// The second weld follows the opposite edge, one slot width away, but runs
					// from its far end back toward the cutoff plane.
					T3D.LineSegment lsBottomOfTopSlotWeld = new T3D.LineSegment (pBottomWeldStart + (T3D.Point)(cConnection.fillerBeam.OutVector * cTopWeld.dLength), pBottomWeldStart);
					cTopWeld.WeldPlateNoPrep(cConnection.fillerBeam.Part, plate, lsBottomOfTopSlotWeld);
				}
			}
			/* Now the Bottom slot slot */
			if (cBottomSlot != null)
			{
				T3D.Point pOutCornerTopOfBottomSlot, pCornerTopOfBottomSlot, pCornerTopOfBottomSlotAfterCutoff, pOutCornerTopOfBottomSlotAfterCutoff;
				
				// Mirrors the top slot: -dHalfY plus half a wall puts the contour at mid-thickness
				// of the bottom wall, with the same sideways offset.
				pOutCornerTopOfBottomSlot = pCenterCutoff + (T3D.Point)(vOutDirection * (-dHalfY + cConnection.fillerBeam.WallThickness * 0.5)) + (T3D.Point)(vSideDirection * (cBottomSlot.dWidth * 0.5));
				pCornerTopOfBottomSlotAfterCutoff = pOutCornerTopOfBottomSlot + (T3D.Point)(cConnection.fillerBeam.OutVector * cBottomSlot.dLength);
				pOutCornerTopOfBottomSlotAfterCutoff = pCornerTopOfBottomSlotAfterCutoff + (T3D.Point)(vSideDirection * (-1 * cBottomSlot.dWidth));
				pCornerTopOfBottomSlot = pOutCornerTopOfBottomSlot + (T3D.Point)(vSideDirection * -cBottomSlot.dWidth);

				Chamfer cSlotFilletChamfer = new Chamfer(cBottomSlot.dRadius, cBottomSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
				Contour cSlotContour = new Contour();
				ContourPoint cPoint1 = new ContourPoint (pOutCornerTopOfBottomSlot, null);
				ContourPoint cPoint2 = new ContourPoint (pCornerTopOfBottomSlotAfterCutoff, cSlotFilletChamfer);
				ContourPoint cPoint3 = new ContourPoint (pOutCornerTopOfBottomSlotAfterCutoff, cSlotFilletChamfer);
				ContourPoint cPoint4 = new ContourPoint (pCornerTopOfBottomSlot, null);
				cSlotContour.AddContourPoint(cPoint4);
				cSlotContour.AddContourPoint(cPoint3);
				cSlotContour.AddContourPoint(cPoint2);
				cSlotContour.AddContourPoint(cPoint1);
				
				VelnotoConnUtils.CutContourPart(cConnection.fillerBeam.Part, cSlotContour, cConnection.fillerBeam.WallThickness + 2);

					/* Top of Bottom slot weld */
				if (cBottomWeld != null)
				{
					T3D.Point pOutCornerWeldStart;
					// The offset is negative here, so the weld line sits on the outer face of the
					// bottom wall.
					pOutCornerWeldStart = pOutCornerTopOfBottomSlot + (T3D.Point)(vOutDirection * (-cConnection.fillerBeam.WallThickness * 0.5));
									
					T3D.LineSegment lsTopOfBottomSlotWeld = new T3D.LineSegment(pOutCornerWeldStart, pOutCornerWeldStart + (T3D.Point)(cConnection.fillerBeam.OutVector * cBottomWeld.dLength));
					cBottomWeld.WeldPlateNoPrep(cConnection.fillerBeam.Part, plate, lsTopOfBottomSlotWeld);

					/* Bottom of Bottom slot weld */
					T3D.Point pBottomWeldStart = pOutCornerWeldStart + (T3D.Point)(vSideDirection * -cBottomSlot.dWidth);
					// As for the top slot, the second bottom weld is laid from its far end back
					// toward the cutoff plane.
					T3D.LineSegment lsBottomOfBottomSlotWeld = new T3D.LineSegment (pBottomWeldStart + (T3D.Point)(cConnection.fillerBeam.OutVector * cBottomWeld.dLength), pBottomWeldStart);
					cBottomWeld.WeldPlateNoPrep(cConnection.fillerBeam.Part, plate, lsBottomOfBottomSlotWeld);
				}
			}
			/* Now the Right slot slot */
			if (cRightSlot != null)
			{
				T3D.Point pBottomRight, pOutBottomRight, pOutTopRight, pTopRight;

				pBottomRight = pRefPoint + (T3D.Point)(vSideDirection * (dHalfX - cConnection.fillerBeam.WallThickness * 0.5)) + (T3D.Point)(vOutDirection * (cRightSlot.dCenterlineOffset - cRightSlot.dWidth * 0.5))
					+ (T3D.Point)(cConnection.fillerBeam.OutVector * (cRightSlot.dEdgeOffset - cRightSlot.dLength * 0.5));
				pOutBottomRight = pBottomRight + (T3D.Point)(cConnection.fillerBeam.OutVector * cRightSlot.dLength);
				pOutTopRight = pOutBottomRight + (T3D.Point)(vOutDirection * cRightSlot.dWidth);
				pTopRight = pBottomRight + (T3D.Point)(vOutDirection * cRightSlot.dWidth);
				
				Chamfer cSlotFilletChamfer = new Chamfer(cRightSlot.dRadius, cRightSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
				Contour cSlotContour = new Contour();
				ContourPoint cPoint1 = new ContourPoint (pBottomRight, cSlotFilletChamfer);
				ContourPoint cPoint2 = new ContourPoint (pOutBottomRight, cSlotFilletChamfer);
				ContourPoint cPoint3 = new ContourPoint (pOutTopRight, cSlotFilletChamfer);
				ContourPoint cPoint4 = new ContourPoint (pTopRight, cSlotFilletChamfer);
				cSlotContour.AddContourPoint(cPoint4);
				cSlotContour.AddContourPoint(cPoint3);
				cSlotContour.AddContourPoint(cPoint2);
				cSlotContour.AddContourPoint(cPoint1);
				
				VelnotoConnUtils.CutContourPart(cConnection.fillerBeam.Part, cSlotContour, cConnection.fillerBeam.WallThickness + 2);
			}
			/* Now the Left slot slot */
			if (cLeftSlot != null)
			{
				T3D.Point pBottomLeft, pOutBottomLeft, pOutTopLeft, pTopLeft;

				pBottomLeft = pRefPoint + (T3D.Point)(vSideDirection * (-dHalfX + cConnection.fillerBeam.WallThickness * 0.5)) + (T3D.Point)(vOutDirection * (cLeftSlot.dCenterlineOffset - cLeftSlot.dWidth * 0.5))
					+ (T3D.Point)(cConnection.fillerBeam.OutVector * (cLeftSlot.dEdgeOffset - cLeftSlot.dLength * 0.5));
				pOutBottomLeft = pBottomLeft + (T3D.Point)(cConnection.fillerBeam.OutVector * cLeftSlot.dLength);
				pOutTopLeft = pOutBottomLeft + (T3D.Point)(vOutDirection * cLeftSlot.dWidth);
				pTopLeft = pBottomLeft + (T3D.Point)(vOutDirection * cLeftSlot.dWidth);
				
				Chamfer cSlotFilletChamfer = new Chamfer(cLeftSlot.dRadius, cLeftSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
				Contour cSlotContour = new Contour();
				ContourPoint cPoint1 = new ContourPoint (pBottomLeft, cSlotFilletChamfer);
				ContourPoint cPoint2 = new ContourPoint (pOutBottomLeft, cSlotFilletChamfer);
				ContourPoint cPoint3 = new ContourPoint (pOutTopLeft, cSlotFilletChamfer);
				ContourPoint cPoint4 = new ContourPoint (pTopLeft, cSlotFilletChamfer);
				cSlotContour.AddContourPoint(cPoint4);
				cSlotContour.AddContourPoint(cPoint3);
				cSlotContour.AddContourPoint(cPoint2);
				cSlotContour.AddContourPoint(cPoint1);

				VelnotoConnUtils.CutContourPart(cConnection.fillerBeam.Part, cSlotContour, cConnection.fillerBeam.WallThickness + 2);
			}
		}
	}
}
