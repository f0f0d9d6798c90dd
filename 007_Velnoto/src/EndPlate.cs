/*
 * Turns the JSON description of an end plate into a Tekla contour plate, then cuts the filler beam
 * and welds the plate to it. The constructor reads the thickness, contour, welds, material and
 * name, and registers the object on the Connection as its part and as a bolted-part provider.
 * Insert builds a local frame at the filler beam's end and places the plate. It then prepares the
 * filler beam, places any opposite stiffener and calls DoWelds. GetBoltedParts and DoWelds both
 * need Insert to have run first, because they use cEndPlate and the plate's bounding points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
	// Logical model representation of VelnotoPlate object in JSON
	public class EndPlate
	{
		public Connection connection;

		// calculated
		public int iId;
		public double dPlateThickness;
		public int iBoltColumns;
		public double dVerticalBoltSpacing;
		public double dDistBoltsToPlateBottom;
		public int iBoltRows;
		public QPlate cPlateToConnect;
		public GeometricPlane cIntersectionPlane;
		public string sMaterialGrade;
		public string sPlateName;

		/// <summary>
		/// Keyed by iId - iGroupId, so the SortedList keeps the points in ascending key order, and
		/// Insert adds them to the plate in that order.
		/// </summary>
		public SortedList<int, JsonContourPoint> lContourPoints;

		/// <summary>
		/// Set by Insert; this is the local origin and axes that each JsonContourPoint is mapped
		/// into model coordinates with.
		/// </summary>
		public Point cRefPoint;
		public Vector cRefVectorX;
		public Vector cRefVectorY;
		public Vector cRefVectorZ;

		public Tekla.Structures.Model.ContourPlate cEndPlate;

		public QWeld cWebWeld;
		public QWeld cTopFlangeWeld;
		public QWeld cBottomFlangeWeld;

		public QBeam cPartToConnectTo;
		private List<JsonNamedValue> lboltArraysList;

		/// <summary>
		/// Corners of the inserted contour's bounding box; only Y and Z are widened past the first
		/// point, so X stays the first point's X.
		/// </summary>
		public Point minPlate;
		public Point maxPlate;
		public Point minBeam;
		public Point maxBeam;
		public Stiffener cOppositeStiffener;
		public Chamfer cStiffRightClip;
		public Chamfer cStiffLeftClip;
		public bool isParallelToHeight = false;
		/// <summary>
		/// Static, so one value is shared by all EndPlate objects; DoWelds overwrites it from the
		/// current instance just before placing HSS web welds.
		/// </summary>
		internal static bool? useWeldParallelToHeight;

		/// <summary>
		/// Handed to the connection as its Part delegate; it returns null until Insert has created
		/// the plate.
		/// </summary>
		public ModelObject Part()
		{
			return cEndPlate;
		}


		/// <summary>
		/// Wires itself into the connection before reading values: it becomes connection.endPlate
		/// and the Part source, and GetBoltedParts is added to the connection's bolted-part
		/// callbacks.
		/// </summary>
		public EndPlate(Connection conn, JsonNamedValue jSpObj, int ComponentId, List<JsonNamedValue> boltArraysList, StiffenerGroup stiffenerGroup)
		{
			connection = conn;
			connection.endPlate = this;
			isParallelToHeight = jSpObj.GetBool("is_parallel_to_height", false);
			connection.Part = Part;
			connection.lGetBoltedParts.Add(GetBoltedParts);
			// Read Values
			iId = jSpObj.GetInt("id");

			JsonNamedValue joWeld;

			// QWeld 1
			joWeld = jSpObj.GetNamedValue("secondary_web_weld_id");
			// Each weld is optional here, but DoWelds throws later if the web weld is absent.
			if(joWeld != null)
				cWebWeld = new QWeld(joWeld);

			// QWeld 2
			joWeld = jSpObj.GetNamedValue("secondary_top_flange_weld_id");
			if (joWeld != null)
				cTopFlangeWeld = new QWeld(joWeld);

			// QWeld 3
			joWeld = jSpObj.GetNamedValue("secondary_bot_flange_weld_id");
			if (joWeld != null)
				cBottomFlangeWeld = new QWeld(joWeld);

			dPlateThickness = jSpObj.GetDouble("thickness");

			lContourPoints = new SortedList<int, JsonContourPoint>();
			List<JsonNamedValue> lContourPointList = jSpObj.GetList("contour", -1);
			if (lContourPointList != null && lContourPointList.Count > 0)
			{
				foreach (JsonNamedValue jSpPoint in lContourPointList)
				{
					JsonContourPoint p = new JsonContourPoint(jSpPoint);

					// SortedList.Add throws ArgumentException on a repeated key; for example iId 7
					// in group 5 and iId 12 in group 10 both give key 2.
					lContourPoints.Add(p.iId - p.iGroupId, p);
				}
			}

			// Material falls back from the connection's end plate material, is overridden by
			// "material_grade" when present, and is then passed through GetMaterialName.
			sMaterialGrade = connection.cInputVars.sEndPlateMat;
			sMaterialGrade = jSpObj.GetString("material_grade", sMaterialGrade);
			sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);

			// sPlateName is still null at this point, so an absent "plate_name" leaves it null and
			// Insert keeps the default plate name.
			sPlateName = jSpObj.GetString("plate_name", sPlateName);
			lboltArraysList = boltArraysList;
			// Only a Beam-type connection with a stiffener group gets an opposite stiffener; it
			// takes the group's first stiffener and both clip chamfers.
			if (connection.eConnectionType == ConnType.Beam && stiffenerGroup != null)
			{
				cOppositeStiffener = stiffenerGroup.lStiffeners[0];
				cStiffRightClip = stiffenerGroup.cRightClip;
				cStiffLeftClip = stiffenerGroup.cLeftClip;
			}
		}
		// add bolts
		public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts
			, QBolts qBolts, string partType, string beamType, bool isMainPart)
		{
			// Every registered callback receives every request, so this one answers only
			// "EndPlate" requests.
			if (partType != "EndPlate")
				return;

			// Bolting before Insert has created the plate is logged and aborts with
			// VelnotoException.
			if (cEndPlate == null)
			{
				connection.LogError("Could not find end plate to bolt.", Log.ErrLevel.Error, Log.PartType.EndPlate, iId);
				throw new VelnotoException();
			}

			BoltedPart part = beambolts.cBolts.GetBoltedPart(cEndPlate, Log.PartType.EndPlate, beambolts.cBolts.cBoltedPart.eHoleType, false);

			part.dPartThickness = dPlateThickness;
			part.cCenterPoint = cEndPlate.GetCoordinateSystem().Origin;
			part.bMainPart = isMainPart;

			if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS)
			{
				// The flag is copied only for HSS filler beams and only when true; otherwise the
				// BoltedPart keeps its own value.
				if (isParallelToHeight)
					part.isParallelToHeight = isParallelToHeight;
			}
			partsList.Add(part);
		}

		// insert articifacts
		public void Insert()
		{
			// Two planes are involved: cIntersectionPlane is used later for cutting and welding,
			// while the plane built from the main beam and the filler's OutVector fixes the
			// plate's origin.
			cIntersectionPlane = connection.GetIntersectionPlane();
			// Define plate coordinate system
			GeometricPlane oPlaneCoordSys = connection.GetIntersectionPlane(connection.mainBeam, connection.fillerBeam.OutVector, connection.eConnectionType);

			// line on intersection plane where fillerbeam center line intersects
			cRefPoint = Intersection.LineToPlane(connection.fillerBeam.CenterLine, oPlaneCoordSys);
			// Moves the origin off the main beam by dMainSpace along the filler's direction; for
			// example, dMainSpace 3 shifts it 3 units.
			cRefPoint += connection.fillerBeam.OutVector.GetNormal() * connection.dMainSpace;

			cRefVectorY = connection.OutFromMain;
			cRefVectorZ = -1.0 * connection.UpMain;
			cRefVectorX = connection.RightOnMain;
			if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS)
			{
				// For an HSS plate parallel to height, the X and Z axes swap roles, which turns
				// the plate's layout by a quarter turn.
				if (isParallelToHeight)
				{
					cRefVectorZ = connection.RightOnMain;
					cRefVectorX = connection.UpMain;
					TransformationPlane currentWorkPlane = connection.model.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
					// Subtracting the transformed origin cancels the work plane's translation and
					// leaves cRefVectorZ as a global direction. If that direction points up, both
					// X and Z are negated so the frame stays consistent.
					Point pointX = currentWorkPlane.TransformationMatrixToGlobal.Transform(cRefVectorZ) - currentWorkPlane.TransformationMatrixToGlobal.Transform(new Point());
					if (pointX.Z > 0)
					{
						cRefVectorZ = -1.0 * cRefVectorZ;
						cRefVectorX = -1.0 * cRefVectorX;
					}
				}
			}

			// create ContourPlate
			cEndPlate = new Tekla.Structures.Model.ContourPlate();

			for (int i = 0; i < lContourPoints.Count; i++)
			{
				Tekla.Structures.Model.ContourPoint oContourPoint = lContourPoints.Values[i].GetTeklaContourPoint(cRefPoint, cRefVectorX, cRefVectorY, cRefVectorZ, lContourPoints.Values[i].oChamfer);
				cEndPlate.AddContourPoint(oContourPoint);
				if (i == 0)
				{
					minPlate = new Point(oContourPoint.X, oContourPoint.Y, oContourPoint.Z);
					maxPlate = new Point(oContourPoint.X, oContourPoint.Y, oContourPoint.Z);
				}
				else
				{
					if (oContourPoint.Y < minPlate.Y)
						minPlate.Y = oContourPoint.Y;
					if (oContourPoint.Y > maxPlate.Y)
						maxPlate.Y = oContourPoint.Y;

					if (oContourPoint.Z < minPlate.Z)
						minPlate.Z = oContourPoint.Z;
					if (oContourPoint.Z > maxPlate.Z)
						maxPlate.Z = oContourPoint.Z;
				}
			}

			// Thickness is rounded to 3 decimals with a '.' separator, for example 12.7 gives
			// "PL12.7" and 9.52381 gives "PL9.524".
			cEndPlate.Profile.ProfileString = "PL" + Math.Round(dPlateThickness, 3).ToString(CultureInfo.InvariantCulture);
			cEndPlate.Position.Plane = Position.PlaneEnum.MIDDLE;
			cEndPlate.Position.Rotation = Position.RotationEnum.FRONT;
			cEndPlate.Position.Depth = Position.DepthEnum.MIDDLE;

			cEndPlate.Material.MaterialString = sMaterialGrade;

			if (!string.IsNullOrEmpty(sPlateName))
				cEndPlate.Name = sPlateName;

			// define phase
			Phase oPhase = new Phase();
			// Prefix and start number follow the filler beam's phase.
			connection.fillerBeam.Part.GetPhase(out oPhase);
			int iPhase = oPhase.PhaseNumber;

			// set part prefix and startnumber
			cEndPlate.PartNumber.Prefix = connection.cInputVars.GetPartPrefix(iPhase);
			cEndPlate.PartNumber.StartNumber = connection.cInputVars.GetPartStartNumber(iPhase);

			// The plate must exist in the model before it is wrapped in a QBeam, before the filler
			// beam is cut, and before welds reference it.
			cEndPlate.Insert();

			cPartToConnectTo = new QBeam(connection.model.cModel, cEndPlate, true);

			// create the openings for the bolts and do the cutting of the beams
			PrepFillerBeam();

			// Do stiffeners
			// we do this after burn, copes, etc. because we need the relevant guides already attached to the system
			if (cOppositeStiffener != null)
			{
				cOppositeStiffener.calcOppStiffener(cStiffRightClip, cStiffLeftClip, connection.GetCenterIntersectPoint());
			}

			// do the welding
			DoWelds();
		}

		/// <summary>
		/// Cuts and copes the filler beam against the intersection plane; the HSS cutter is tried
		/// first and takes priority over the plain beam cutter.
		/// </summary>
		private void PrepFillerBeam()
		{
			if (connection.cHSSBeamPreps != null)
			{
				connection.cHSSBeamPreps.CutOffHSSBeam();
				// The setback found by the HSS cutoff is copied so that the coping below works
				// from the same setback.
				connection.cBeamPreps.dSetback = connection.cHSSBeamPreps.dSetback;
				connection.cBeamPreps.DoCoping(connection.fillerBeam, cIntersectionPlane, isParallelToHeight);
			}
			else if (connection.cBeamPreps != null)
			{
				connection.cBeamPreps.CutOffBeam(connection.fillerBeam, cIntersectionPlane, connection.dMainSpace);
				connection.cBeamPreps.DoCoping(connection.fillerBeam, cIntersectionPlane);
			}

			// Burning flush, clipping and coping the flanges run after either branch.
			connection.cBeamPreps.BurnFlush(connection.fillerBeam, cIntersectionPlane);
			connection.cBeamPreps.ClipFlanges(connection.fillerBeam, connection.mainBeam);
			connection.cBeamPreps.CopeFlanges(connection.fillerBeam, cIntersectionPlane);
			connection.cBeamPreps.bBeamPrepsDone = true;
		}
		public void DoWelds()
		{
			// Corrects the half-web offset for a skewed plane: a right vector exactly 90° from the
			// normal gives dCos 1 and an offset of half the web thickness, while a 60° skew gives
			// dCos 0.5 and doubles it.
			double dCos = Math.Cos(connection.fillerBeam.RightVector.GetAngleBetween(cIntersectionPlane.Normal) - (Math.PI / 2.0));
			Vector vMove = connection.fillerBeam.WebThickness * 0.5 / dCos * connection.RightOnMain;
			GeometricPlane oSetbackPlane = connection.cBeamPreps.GetSetbackPlane();
			// HSS welds sit on the intersection plane moved to the HSS cutoff centre instead of
			// the beam-prep setback plane.
			if (connection.cHSSBeamPreps != null)
			{
				oSetbackPlane = cIntersectionPlane;
				oSetbackPlane.Origin = connection.cHSSBeamPreps.pCenterCutoff;
			}
			Point t1 = connection.fillerBeam.StartTopLeftPoint;
			Point t2 = connection.fillerBeam.StartTopRightPoint;
			Point b2 = connection.fillerBeam.StartBottomLeftPoint;
			Point b1 = connection.fillerBeam.StartBottomRightPoint;

			// Each start corner is projected along the filler beam's direction onto the setback
			// plane, giving the corners at the cut end where the welds lie.
			Line lineTopleft = new Line(t1, connection.fillerBeam.OutVector);
			Line lineTopright = new Line(t2, connection.fillerBeam.OutVector);
			Line linebottomLeft = new Line(b2, connection.fillerBeam.OutVector);
			Line linebottomright = new Line(b1, connection.fillerBeam.OutVector);

			t1 = Intersection.LineToPlane(lineTopleft, oSetbackPlane);
			t2 = Intersection.LineToPlane(lineTopright, oSetbackPlane);
			b2 = Intersection.LineToPlane(linebottomLeft, oSetbackPlane);
			b1 = Intersection.LineToPlane(linebottomright, oSetbackPlane);

			PolygonWeld weld = new PolygonWeld();

			// Missing web weld data stops the method before any weld is inserted.
			if (cWebWeld == null)
				throw new Exception(string.Format(CultureInfo.InvariantCulture, "End plate with id: " + iId + " has no welds defined!"));

			// Comes from the bounding points that Insert filled in.
			Point endPlateCenter = getCenterEndPlate();
			if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS)
			{
				cWebWeld.SetWeldParameters(weld);

				weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
				weld.MainObject = connection.fillerBeam.Part;
				weld.SecondaryObject = cEndPlate;

				useWeldParallelToHeight = isParallelToHeight;

				double minY = Math.Min(Math.Min(Math.Min(b2.Y, b1.Y), t1.Y), t2.Y);
				double maxY = Math.Max(Math.Max(Math.Max(b2.Y, b1.Y), t1.Y), t2.Y);

				double minZ = Math.Min(Math.Min(Math.Min(b2.Z, b1.Z), t1.Z), t2.Z);
				double maxZ = Math.Max(Math.Max(Math.Max(b2.Z, b1.Z), t1.Z), t2.Z);

				// Parallel to height: the two web welds lie on the faces at minY and maxY and run
				// along Z. Otherwise they lie at minZ and maxZ and run along Y. Each is dLength
				// long and centred on the plate; for example, dLength 100 with centre Z 500 runs
				// from 450 to 550.
				if (useWeldParallelToHeight.HasValue && useWeldParallelToHeight.Value == true)
				{
					weld.Polygon.Points.Add(new Point(b2.X, minY, endPlateCenter.Z - (this.cWebWeld.dLength / 2.0)));
					weld.Polygon.Points.Add(new Point(b1.X, minY, endPlateCenter.Z + (this.cWebWeld.dLength / 2.0)));
				}
				else
				{
					weld.Polygon.Points.Add(new Point(b2.X, endPlateCenter.Y - (this.cWebWeld.dLength / 2.0), minZ));
					weld.Polygon.Points.Add(new Point(t1.X, endPlateCenter.Y + (this.cWebWeld.dLength / 2.0), minZ));
				}
				weld.Insert();
				// The same weld object is reused for the second side; it was already inserted, so
				// clearing it only resets the polygon for the next Insert.
				weld.Polygon.Points.Clear();

				if (useWeldParallelToHeight.HasValue && useWeldParallelToHeight.Value == true)
				{
					weld.Polygon.Points.Add(new Point(t1.X, maxY, endPlateCenter.Z - (this.cWebWeld.dLength / 2.0)));
					weld.Polygon.Points.Add(new Point(t2.X, maxY, endPlateCenter.Z + (this.cWebWeld.dLength / 2.0)));
				}
				else
				{
					weld.Polygon.Points.Add(new Point(b1.X, endPlateCenter.Y - (this.cWebWeld.dLength / 2.0), maxZ));
					weld.Polygon.Points.Add(new Point(t2.X, endPlateCenter.Y + (this.cWebWeld.dLength / 2.0), maxZ));
				}
				weld.Insert();

			}
			else
			{
				// For non-HSS beams, the midpoints of the top and bottom corner pairs are shifted
				// by vMove along RightOnMain.
				maxBeam = new Point((0.5 * new Vector(t1 + t2)) + vMove);
				minBeam = new Point((0.5 * new Vector(b2 + b1)) + vMove);

				cWebWeld.SetWeldParameters(weld);
				weld.MainObject = connection.fillerBeam.Part;
				weld.SecondaryObject = cEndPlate;

				// One web weld at minBeam's X and Z, spanning dLength in Y around the plate
				// centre.
				weld.Polygon.Points.Add(new Point(minBeam.X, endPlateCenter.Y - (this.cWebWeld.dLength / 2.0), minBeam.Z));
				weld.Polygon.Points.Add(new Point(minBeam.X, endPlateCenter.Y + (this.cWebWeld.dLength / 2.0), minBeam.Z));

				weld.Insert();
			}

			// Flange welds are optional, and each gets a fresh PolygonWeld.
			if (cTopFlangeWeld != null)
			{
				weld = new PolygonWeld();
				cTopFlangeWeld.SetWeldParameters(weld);

				weld.MainObject = connection.fillerBeam.Part;
				weld.SecondaryObject = cEndPlate;

				if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS && isParallelToHeight)
				{
					// For an HSS plate parallel to height, the side edges b2–t1 and b1–t2 are
					// welded instead of the top t1–t2 and bottom b2–b1 edges.
					weld.Polygon.Points.Add(b2);
					weld.Polygon.Points.Add(t1);
				}
				else
				{
					weld.Polygon.Points.Add(t1);
					weld.Polygon.Points.Add(t2);
				}
				weld.Insert();
			}

			if (cBottomFlangeWeld != null)
			{
				weld = new PolygonWeld();
				cBottomFlangeWeld.SetWeldParameters(weld);

				weld.MainObject = connection.fillerBeam.Part;
				weld.SecondaryObject = cEndPlate;

				if (connection.fillerBeam.eBeamType == QBeam.BeamType.HSS && isParallelToHeight)
				{
					weld.Polygon.Points.Add(b1);
					weld.Polygon.Points.Add(t2);
				}
				else
				{
					weld.Polygon.Points.Add(b2);
					weld.Polygon.Points.Add(b1);
				}
				weld.Insert();
			}
		}
		/// <summary>
		/// Midpoint of the bounding corners; valid only after Insert has set minPlate and maxPlate.
		/// </summary>
		public Point getCenterEndPlate()
		{
			Vector distance = new Vector(maxPlate - minPlate);
			return minPlate + (distance * 0.5);
		}
	}
}
