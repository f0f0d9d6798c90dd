/*
 * Builds a gusset plate from its JSON description and places it in the Tekla model, together with
 * its erection bolts, slots, welds and an optional column shear plate. The constructor only parses
 * the JSON into fields; nothing enters the model until one of the Insert overloads runs. Both
 * overloads build the plate in a local frame anchored where the filler beam's center line meets
 * the connection's intersection plane. They then insert the plate and only after that run DoWelds
 * and DoConnections, because those use the inserted cPlate. DoBolts and DoPlateSlot run only from
 * Insert(bool) and share the isAngle flag it stores.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Plugins;
using Velnoto.json;
using c = Velnoto.Constants;

namespace Velnoto {
	public class GussetPlate {

		public Connection conn;
		public List<Point> lPoints = new List<Point>();
		public int iId;
		public double dPlateThickness;
		public SortedList<int, JsonContourPoint> lContourPoints;
		public List<WeldGroup> lWeldGroups;
		public List<ErectionBolts> erectionBoltsList = new List<ErectionBolts> ();
		public ContourPlate cPlate;
		public GeometricPlane cIntersectionPlane;
		public Point cRefPoint;
		public Vector cRefVectorX;
		public Vector cRefVectorY;
		public Vector cRefVectorZ;
		public ShearPlate cColumnShearPlate;

		public JsonNamedValue jobj;
		public ConnType connType;
		public string sMaterialGrade;
		public string sPlateName;
		private int GussetNumber;
		private bool isAngle = false;

		public GussetPlate(Connection conn, JsonNamedValue jGussetPlateObj) {
			this.conn = conn;
			this.conn.gussetPlate = this;

			this.iId = jGussetPlateObj.GetInt("id", 0);
			this.dPlateThickness = jGussetPlateObj.GetDouble("thickness", 0);
			this.lContourPoints = new SortedList<int, JsonContourPoint>();
			List<JsonNamedValue> jContourPointsList = jGussetPlateObj.GetList("contour", -1);
			if (jContourPointsList != null && jContourPointsList.Count > 0) {
				foreach (JsonNamedValue jContourPointObj in jContourPointsList) {
					JsonContourPoint conpoint = new JsonContourPoint(jContourPointObj);
					// Points are keyed by iId minus iGroupId, so the plate outline follows
					// ascending key order, not JSON order; two points with the same key make
					// SortedList.Add throw.
					lContourPoints.Add(conpoint.iId - conpoint.iGroupId, conpoint);
				}
				double dPointsProcessed = 1 / (double)jContourPointsList.Count;
			}

			this.lWeldGroups = new List<WeldGroup>();
			List<JsonNamedValue> jWeldGroupsList = jGussetPlateObj.GetList("weld_group", -1);
			if (jWeldGroupsList != null) {
				foreach (JsonNamedValue jWeldGroupObj in jWeldGroupsList) {
					WeldGroup weldGroup = null;
					// The sign given to every weld group depends only on which way the connection
					// points along global X: -1 when OutFromMain.X is negative, otherwise 1
					// (including exactly 0).
					if (conn.OutFromMain.X < 0) {
						weldGroup = new WeldGroup(jWeldGroupObj, -1);
					} else {
						weldGroup = new WeldGroup(jWeldGroupObj, 1);
					}
					lWeldGroups.Add(weldGroup);
				}
			}
			// Up to three bolt arrangements are collected in this fixed order, and missing ones
			// are skipped. Insert(bool) bolts the first, makes holes only for the second and never
			// uses a third.
			this.jobj = jGussetPlateObj.GetNamedValue("diagonal_edge_bolt_arrangements_id");
			if (jobj != null) {
				erectionBoltsList.Add(new ErectionBolts (jobj));
			}
			this.jobj = jGussetPlateObj.GetNamedValue("diagonal_edge_erection_bolt_arrangements_id_1");
			if (jobj != null) {
				erectionBoltsList.Add(new ErectionBolts (jobj));
			}
			this.jobj = jGussetPlateObj.GetNamedValue("diagonal_edge_erection_bolt_arrangements_id_2");
			if (jobj != null) {
				erectionBoltsList.Add(new ErectionBolts(jobj));
			}
			JsonNamedValue jColumnConnObj = jGussetPlateObj.GetNamedValue("column_conn");
			if (jColumnConnObj != null) {
				string type = jColumnConnObj.GetString("type", "", -1);
				// "Column Flange" is tested first, so a type naming both gets ColumnFlange; a type
				// naming neither leaves connType at its default value.
				if (type.Contains("Column Flange")) {
					this.connType = ConnType.ColumnFlange;
				} else if (type.Contains("Column Web")) {
					this.connType = ConnType.ColumnWeb;
				}
				JsonNamedValue jShearPlateObj = jColumnConnObj.GetNamedValue("shear_plate_id");
				if (jShearPlateObj != null) {
					this.cColumnShearPlate = new ShearPlate(conn, jShearPlateObj, this.cPlate, connType);
				}
			}

			// Material resolves in three steps: the connection's default gusset material, replaced
			// by the JSON "material_grade" when present, then mapped through GetMaterialName.
			this.sMaterialGrade = conn.cInputVars.sVBGussetMat;
			this.sMaterialGrade = jGussetPlateObj.GetString("material_grade", this.sMaterialGrade);
			this.sMaterialGrade = InputVariables.GetMaterialName(this.sMaterialGrade);
			sPlateName = jGussetPlateObj.GetString("plate_name", sPlateName);
		}

		public Log.PartType PartType {
			get {
				return Log.PartType.GussetPlate;
			}
		}

		/// <summary>
		/// isangle is kept in isAngle for the later DoBolts and DoPlateSlot calls. When set, the
		/// reference point is dropped or raised to the main beam center line's Z, so the plate sits
		/// at the main beam's height instead of the filler's intersection height.
		/// </summary>
		public void Insert(bool isangle) {
			isAngle = isangle;
			GeometricPlane intersectionPlane = conn.GetIntersectionPlane(conn.mainBeam, conn.fillerBeam.OutVector,connType);
			this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.CenterLine, intersectionPlane);
			if (isangle) {
				this.cRefPoint.Z = conn.mainBeam.CenterLine.Origin.Z;
			}
			// Local axes for the contour points: X along OutFromMain, Y along the main beam's out
			// vector, Z along RightOnMain.
			this.cRefVectorY = conn.mainBeam.OutVector;
			this.cRefVectorZ = conn.RightOnMain;
			this.cRefVectorX = conn.OutFromMain;
			this.cPlate = new ContourPlate();
			for (int i = 0; i < lContourPoints.Count; i++) {
				Tekla.Structures.Model.ContourPoint currentContourPoint = lContourPoints.Values[i].GetTeklaContourPoint(cRefPoint, cRefVectorX, cRefVectorY, cRefVectorZ, this.lContourPoints.Values[i].oChamfer);
				this.cPlate.AddContourPoint(currentContourPoint);
			}
			// Thickness is rounded to three decimals and printed with the invariant culture, so
			// 9.52501 gives "PL9.525" and 12.0 gives "PL12", with a dot decimal separator on any
			// locale.
			this.cPlate.Profile.ProfileString = "PL" + Math.Round(this.dPlateThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
			this.cPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
			this.cPlate.Position.Rotation = Position.RotationEnum.FRONT;
			this.cPlate.Position.Depth = Position.DepthEnum.MIDDLE;
			this.cPlate.Material.MaterialString = sMaterialGrade;
			if (!string.IsNullOrEmpty(sPlateName)) {
				this.cPlate.Name = sPlateName;
			}
			Phase cPhase = new Phase ();
			// Numbering follows the filler beam's phase, so the plate gets the prefix and start
			// number set for that phase.
			conn.fillerBeam.Part.GetPhase (out cPhase);
			int iPhaseNumber = cPhase.PhaseNumber;
			this.cPlate.PartNumber.Prefix = conn.cInputVars.GetPartPrefix (iPhaseNumber);
			this.cPlate.PartNumber.StartNumber = conn.cInputVars.GetPartStartNumber (iPhaseNumber);
			this.cPlate.SetLabel("GussetPlate"+GussetNumber.ToString());
			this.GussetNumber++;
			// The plate must be inserted before bolting, because DoBolts reads its contour and
			// binds bolts to it.
			this.cPlate.Insert();

			// The first arrangement gets real bolts; the second, when present, gets only holes at
			// its own positions.
			if (erectionBoltsList.Count > 0) {
				DoBolts (cRefPoint, conn.fillerBeam.OutVector, erectionBoltsList [0], false);
				if (erectionBoltsList.Count > 1) {
					this.DoBolts (cRefPoint, conn.fillerBeam.OutVector, erectionBoltsList [1], true);
				}
			}
			this.DoWelds();
			this.DoConnections();
		}
		/// <summary>
		/// Places the gusset and a knife plate in the same local frame, with no angle adjustment
		/// and no bolts. It does not set isAngle, so that flag keeps any earlier value.
		/// </summary>
		public void Insert(KnifePlate knifePlate) {
			GeometricPlane intersectionPlane = conn.GetIntersectionPlane(conn.mainBeam, conn.fillerBeam.OutVector, connType);
			this.cRefPoint = Intersection.LineToPlane(conn.fillerBeam.CenterLine, intersectionPlane);
			this.cRefVectorY = conn.mainBeam.OutVector;
			this.cRefVectorZ = conn.RightOnMain;
			this.cRefVectorX = conn.OutFromMain;
			this.cPlate = new ContourPlate();
			for (int i = 0; i < lContourPoints.Count; i++) {
				Tekla.Structures.Model.ContourPoint currentContourPoint = lContourPoints.Values[i].GetTeklaContourPoint(cRefPoint, cRefVectorX, cRefVectorY, cRefVectorZ, this.lContourPoints.Values[i].oChamfer);
				this.cPlate.AddContourPoint(currentContourPoint);
			}
			this.cPlate.Profile.ProfileString = "PL" + Math.Round(this.dPlateThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
			this.cPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
			this.cPlate.Position.Rotation = Position.RotationEnum.FRONT;
			this.cPlate.Position.Depth = Position.DepthEnum.MIDDLE;
			this.cPlate.Material.MaterialString = sMaterialGrade;
			if (!string.IsNullOrEmpty(sPlateName)) {
				this.cPlate.Name = sPlateName;
			}
			Phase cPhase = new Phase();
			conn.fillerBeam.Part.GetPhase(out cPhase);
			int iPhaseNumber = cPhase.PhaseNumber;
			this.cPlate.PartNumber.Prefix = conn.cInputVars.GetPartPrefix(iPhaseNumber);
			this.cPlate.PartNumber.StartNumber = conn.cInputVars.GetPartStartNumber(iPhaseNumber);
			this.cPlate.SetLabel("GussetPlate" + GussetNumber.ToString());
			this.GussetNumber++;
			this.cPlate.Insert();
			// The knife plate takes its own thickness, material and name but the gusset's
			// reference frame and the filler beam's phase numbering.
			knifePlate.cContourPlate = new ContourPlate();
			for (int i = 0; i < knifePlate.lContourPoints.Count; i++)
			{
				Tekla.Structures.Model.ContourPoint currentContourPoint = knifePlate.lContourPoints.Values[i].GetTeklaContourPoint(cRefPoint, cRefVectorX, cRefVectorY, cRefVectorZ, knifePlate.lContourPoints.Values[i].oChamfer);
				knifePlate.cContourPlate.AddContourPoint(currentContourPoint);
			}
			knifePlate.cContourPlate.Profile.ProfileString = "PL" + Math.Round(knifePlate.dPlateThickness, 3).ToString(System.Globalization.CultureInfo.InvariantCulture);
			knifePlate.cContourPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
			knifePlate.cContourPlate.Position.Rotation = Position.RotationEnum.FRONT;
			knifePlate.cContourPlate.Position.Depth = Position.DepthEnum.MIDDLE;
			knifePlate.cContourPlate.Material.MaterialString = knifePlate.sMaterialGrade;
			if (!string.IsNullOrEmpty(knifePlate.sPlateName)) {
				knifePlate.cContourPlate.Name = knifePlate.sPlateName;
			}
			knifePlate.cContourPlate.PartNumber.Prefix = conn.cInputVars.GetPartPrefix(iPhaseNumber);
			knifePlate.cContourPlate.PartNumber.StartNumber = conn.cInputVars.GetPartStartNumber(iPhaseNumber);
			knifePlate.cContourPlate.Insert();
			this.DoWelds();
			this.DoConnections();
		}
		/// <summary>
		/// Puts one bolt arrangement between the filler beam and the inserted plate, first
		/// inserting any extra hole arrays that QBolts prepares from the sorted part list.
		/// </summary>
		public void DoBolts(Point cRefPoint, Vector outVector, ErectionBolts erecBolts, bool OnlyHole) {
			double ffcBeamWidth;
			double upy = conn.fillerBeam.UpVector.Y;
			double rightY = conn.fillerBeam.RightVector.Y;
			// Whichever of the filler's up or right vector lies closer to global Y selects width
			// or height; that value later becomes the bolt cut length.
			if (Math.Abs(upy) >= Math.Abs(rightY)) {
				ffcBeamWidth = conn.fillerBeam.BeamWidth;
			}
			else {
				ffcBeamWidth = conn.fillerBeam.BeamHeight;
			}
			erecBolts.cBolts.cBoltedBeam.cPart = conn.fillerBeam.Part;
			erecBolts.cBolts.cBoltedBeam.dPartThickness = 10.0;
			erecBolts.cBolts.cBoltedBeam.cCenterPoint = conn.fillerBeam.Part.GetCoordinateSystem().Origin;
			erecBolts.cBolts.cBoltedPart.cPart = this.cPlate;
			erecBolts.cBolts.cBoltedPart.dPartThickness = this.dPlateThickness;
			// The plate's bolted-part center is taken as its first contour point.
			Tekla.Structures.Model.ContourPoint cPoint = (Tekla.Structures.Model.ContourPoint)this.cPlate.Contour.ContourPoints[0];
			erecBolts.cBolts.cBoltedPart.cCenterPoint = new Point(cPoint.X, cPoint.Y, cPoint.Z);

			erecBolts.cBolts.lBoltedParts.Add(erecBolts.cBolts.cBoltedBeam);
			erecBolts.cBolts.lBoltedParts.Add(erecBolts.cBolts.cBoltedPart);

			// Keys 0.0 and 0.1 order the beam before the plate in the stack used to work out
			// holes.
			erecBolts.cBolts.lSortedParts.Add(0.0, erecBolts.cBolts.cBoltedBeam);
			erecBolts.cBolts.lSortedParts.Add( 0.1, erecBolts.cBolts.cBoltedPart);

			BoltArray boltarray = new BoltArray();
			boltarray.Position.Depth = Position.DepthEnum.MIDDLE;
			boltarray.Position.Plane = Position.PlaneEnum.MIDDLE;
			boltarray.Position.Rotation = Position.RotationEnum.BACK;
			boltarray.Position.RotationOffset = 0;
			boltarray.Hole3 = false;
			boltarray.Hole4 = false;
			boltarray.Hole5 = false;
			if (OnlyHole) {
				boltarray.Bolt = false;
			}
			else {
				boltarray.Bolt = true;
			}
			boltarray.BoltSize = erecBolts.cBolts.dBoltDiameter;
			boltarray.BoltStandard = erecBolts.cBolts.sBoltsType;
			boltarray.BoltType = erecBolts.cBolts.bFieldBolt ? BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE : BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
			boltarray.ThreadInMaterial = BoltGroup.BoltThreadInMaterialEnum.THREAD_IN_MATERIAL_YES;
			if (erecBolts.cBolts.sWasherType == "F436")
			{
				if (erecBolts.cBolts.dLeftWasherThickness > 0)
				{
					boltarray.Washer1 = true;
				}
				else
				{
					boltarray.Washer1 = false;
				}
				if (erecBolts.cBolts.dMiddleWasherThickness > 0)
				{
					boltarray.Washer2 = true;
				}
				else
				{
					boltarray.Washer2 = false;
				}
				if (erecBolts.cBolts.dRightWasherThickness > 0)
				{
					boltarray.Washer3 = true;
				}
				else
				{
					boltarray.Washer3 = false;
				}
			}
			else
			{
				boltarray.Washer1 = false;
				boltarray.Washer2 = false;
				boltarray.Washer3 = false;
			}
			boltarray.Nut1 = true;
			boltarray.Nut2 = false;
			boltarray.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;
			// The first bolt is offset from the reference point along global X and Y, using only
			// the signs of the out vector. For example, outVector (-0.8, 0.6, 0) with offsets 50
			// and 75 gives ref + (-50, 75, 0).
			Point p1 = cRefPoint + new Vector(outVector.X, 0, 0).GetNormal()*Math.Abs(erecBolts.dBoltToHorizontalEdge) + new Vector(0, outVector.Y, 0).GetNormal() * Math.Abs(erecBolts.dBoltToVerticalEdge);
			boltarray.FirstPosition =p1;
			// At least 10 is used so the second position differs from the first even when the
			// spacing is 0, which keeps the array direction defined.
			boltarray.SecondPosition = p1 + outVector.GetNormal() * Math.Max(erecBolts.dVerticalBoltSpacing, 10);
			// The leading 0 is the first row, followed by one spacing per extra row; 3 rows at 76
			// give 0, 76, 76. Columns below work the same way.
			boltarray.AddBoltDistX(0);
			if (erecBolts.iBoltRows > 1) {
				for (int i = 1; i < erecBolts.iBoltRows; i++) {
					boltarray.AddBoltDistX(erecBolts.dVerticalBoltSpacing);
				}
			}
			boltarray.AddBoltDistY(0);
			if (erecBolts.iBoltColumns > 1) {
				for (int i = 1; i < erecBolts.iBoltColumns; i++) {
					boltarray.AddBoltDistY(erecBolts.dHorizontalBoltSpacing);
				}
			}
			boltarray.PartToBoltTo = conn.fillerBeam.Part;
			boltarray.PartToBeBolted = this.cPlate;
			// Rotation becomes FRONT when the filler beam's local origin lies above global Z = 0.
			if(boltarray.PartToBoltTo.GetCoordinateSystem().Origin.Z > 0) {
				boltarray.Position.Rotation = Position.RotationEnum.FRONT;
			}

			boltarray.CutLength = ffcBeamWidth;
			// When neither hole is standard and the two hole shapes differ, the plate's place in
			// the stack takes a copy of the beam's hole data and the bolts bind only to the beam.
			// The plate's own slot is then cut by DoPlateSlot, whose test must stay the same as
			// this one.
			if (!isAngle && erecBolts.cBolts.cBoltedBeam.eHoleType != HoleType.STD && erecBolts.cBolts.cBoltedPart.eHoleType != HoleType.STD) {
				if (!erecBolts.cBolts.cBoltedBeam.EqualHoles(erecBolts.cBolts.cBoltedPart)) {
					BoltedPart cBoltedPartClone = new BoltedPart(erecBolts.cBolts.cBoltedBeam);
					erecBolts.cBolts.lSortedParts[0.1] = cBoltedPartClone;
					boltarray.PartToBeBolted = conn.fillerBeam.Part;
				}
			}
			erecBolts.cBolts.NeedsHoleArray(erecBolts.cBolts.lSortedParts);
			erecBolts.cBolts.DoBoltArrayHoles(boltarray, erecBolts.cBolts.lSortedParts, false);

			// Each hole array takes its settings from the bolt array and is inserted before the
			// bolts themselves.
			foreach (BoltArray holeArray in erecBolts.cBolts.lHoles) {
				erecBolts.cBolts.CopyHoleArray(holeArray, boltarray);
				holeArray.Insert();
			}
			// The comment property is set only when the bolt array was inserted.
			if (boltarray.Insert()) {
				boltarray.SetUserProperty("BOLT_COMMENT", erecBolts.sboltComment);
			}
			this.DoPlateSlot(boltarray, erecBolts);
		}

		/// <summary>
		/// Cuts the plate's own slotted holes in the mismatched-hole case detected in DoBolts, one
		/// per bolt row. Columns get no separate slots.
		/// </summary>
		public void DoPlateSlot(BoltArray boltarray, ErectionBolts erecBolts) {
			if (!isAngle && erecBolts.cBolts.cBoltedBeam.eHoleType != HoleType.STD && erecBolts.cBolts.cBoltedPart.eHoleType != HoleType.STD) {
				if (!erecBolts.cBolts.cBoltedBeam.EqualHoles(erecBolts.cBolts.cBoltedPart)) {
					Vector ffcVertical;
					double UpY = conn.fillerBeam.UpVector.Y;
					double rightY = conn.fillerBeam.RightVector.Y;
					// The slot's width direction is whichever of the filler's up or right vectors
					// is closer to global Y, flipped so that it points toward positive Y.
					if (Math.Abs(UpY) >= Math.Abs(rightY)) {
						if (UpY > 0) {
							ffcVertical = conn.fillerBeam.UpVector;
						}
						else {
							ffcVertical = new Vector(-1 * conn.fillerBeam.UpVector);
						}
					}
					else {
						if (rightY > 0) {
							ffcVertical = conn.fillerBeam.RightVector;
						}
						else {
							ffcVertical = new Vector(-1 * conn.fillerBeam.RightVector);
						}
					}
					Slot fillerBeamSlot = new Slot();
					fillerBeamSlot.dLength = erecBolts.cBolts.cBoltedPart.dHoleLength;
					fillerBeamSlot.dWidth = erecBolts.cBolts.cBoltedPart.dHoleWidth;
					fillerBeamSlot.dRadius = erecBolts.cBolts.cBoltedPart.dHoleWidth / 2.0;

					// Spacing is read from the second X distance. For distances 0, 76, 76, count
					// is 3 and slots are centered at 0, 76 and 152 along the filler's out vector.
					// A single row or a zero spacing gives one slot.
					double boltdistX = boltarray.GetBoltDistXCount() > 1 ? boltarray.GetBoltDistX(1) : 0;
					int count = 1;
					if (boltdistX > 0) {
						count = boltarray.GetBoltDistXCount();
					}
					for (int i = 1; i <= count; i++) {
						Point p1 = boltarray.FirstPosition;
						if (i >= 2) {
							p1 = boltarray.FirstPosition + (conn.fillerBeam.OutVector * ((i - 1) * boltdistX));
						}
						// P1 is the corner half a length back along the out vector and half a
						// width against ffcVertical, so the rectangle is centered on the bolt.
						Point slotRefPointP1 = (Point)(p1 + (ffcVertical * (-fillerBeamSlot.dWidth * 0.5)) + (conn.fillerBeam.OutVector * (-fillerBeamSlot.dLength * 0.5)));
						Point slotRefPointP2 = (Point)(slotRefPointP1 + (conn.fillerBeam.OutVector * fillerBeamSlot.dLength));
						Point slotRefPointP3 = (Point)(slotRefPointP2 + (ffcVertical * (fillerBeamSlot.dWidth)));
						Point slotRefPointP4 = (Point)(slotRefPointP1 + (ffcVertical * (fillerBeamSlot.dWidth)));

						// Rounding every corner by half the width turns the rectangle into a slot
						// with round ends.
						Chamfer boltchamfer = new Chamfer(fillerBeamSlot.dRadius, fillerBeamSlot.dRadius, Chamfer.ChamferTypeEnum.CHAMFER_ROUNDING);
						Contour cSlotContour = new Contour();
						Tekla.Structures.Model.ContourPoint ffcSlotContourP1 = new Tekla.Structures.Model.ContourPoint(slotRefPointP1, boltchamfer);
						Tekla.Structures.Model.ContourPoint ffcSlotContourP2 = new Tekla.Structures.Model.ContourPoint(slotRefPointP2, boltchamfer);
						Tekla.Structures.Model.ContourPoint ffcSlotContourP3 = new Tekla.Structures.Model.ContourPoint(slotRefPointP3, boltchamfer);
						Tekla.Structures.Model.ContourPoint ffcSlotContourP4 = new Tekla.Structures.Model.ContourPoint(slotRefPointP4, boltchamfer);
						// Corners are added in reverse order, P4 to P1.
						cSlotContour.AddContourPoint(ffcSlotContourP4);
						cSlotContour.AddContourPoint(ffcSlotContourP3);
						cSlotContour.AddContourPoint(ffcSlotContourP2);
						cSlotContour.AddContourPoint(ffcSlotContourP1);

						// The cut is 2 thicker than the plate.
						VelnotoConnUtils.CutContourPart(this.cPlate, cSlotContour, (this.dPlateThickness) + 2);
					}
				}
			}
		}

		/// <summary>
		/// Each weld group welds the inserted plate into the connection, using the same reference
		/// point and plate thickness.
		/// </summary>
		public void DoWelds() {
			foreach (WeldGroup weldGrp in this.lWeldGroups) {
				weldGrp.WeldBeam(this.cPlate, this.conn, cRefPoint, dPlateThickness);
			}
		}

		/// <summary>
		/// Runs only when the JSON gave a column connection with a shear plate, wrapping the
		/// inserted gusset in a QPlate for the model.
		/// </summary>
		public void DoConnections() {
			if (cColumnShearPlate != null) {
				cColumnShearPlate.Insert (new QPlate (conn.model.cModel, cPlate));
			}
		}

		/// <summary>
		/// One bolt pattern read from JSON: counts, spacings, first-bolt offsets, a comment, and
		/// the QBolts hardware, which is flagged as belonging to a gusset.
		/// </summary>
		public class ErectionBolts {
			internal int iBoltColumns { get; set; }
			internal int iBoltRows { get; set; }
			internal string sboltComment { get; set; }
			internal double dVerticalBoltSpacing { get; set; }
			internal double dHorizontalBoltSpacing { get; set; }
			internal double dBoltToHorizontalEdge { get; set; }
			internal double dBoltToVerticalEdge { get; set; }
			internal QBolts cBolts { get; set; }
			internal ErectionBolts(JsonNamedValue jobj) {
				this.iBoltColumns = jobj.GetInt("bolt_columns");
				this.iBoltRows = jobj.GetInt("bolt_rows");
				this.sboltComment = jobj.GetString("bolt_comment");
				JsonNamedValue jbolt = jobj.GetNamedValue("bolt_id");
				this.cBolts = new QBolts(jbolt);
				this.cBolts.isGusset = true;
				this.dVerticalBoltSpacing = jobj.GetDouble("vertical_bolt_spacing");
				this.dHorizontalBoltSpacing = jobj.GetDouble("horizontal_bolt_spacing");
				this.dBoltToHorizontalEdge = jobj.GetDouble("bolt1_horizontal_offset");
				this.dBoltToVerticalEdge = jobj.GetDouble("bolt1_vertical_offset");
			}
		}
	}
}
