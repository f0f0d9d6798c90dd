/*
 * Reads a knife plate from JSON, holds the inserted Tekla contour plate and supplies it as a
 * bolted part. It follows the same pattern as the end plate: the constructor registers the object
 * on the Connection as connection.knifePlate, as the Part source and as a bolted-part callback. It
 * then reads the welds, thickness, contour, material and name. This file defines no stiffener
 * handling and no insertion of its own.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace Velnoto
{
	// Logical model representation of VelnotoPlate object in JSON
	public class KnifePlate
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

		public SortedList<int, JsonContourPoint> lContourPoints;

		public Point cRefPoint;
		public Vector cRefVectorX;
		public Vector cRefVectorY;
		public Vector cRefVectorZ;

		public Tekla.Structures.Model.ContourPlate cContourPlate;

		public QWeld cWebWeld;
		public QWeld cTopFlangeWeld;
		public QWeld cBottomFlangeWeld;

		public QBeam cPartToConnectTo;
		private List<JsonNamedValue> lboltArraysList;

		public Point minPlate;
		public Point maxPlate;
		public Point minBeam;
		public Point maxBeam;
		public Stiffener cOppositeStiffener;
		public Chamfer cStiffRightClip;
		public Chamfer cStiffLeftClip;

		public bool isParallelToHeight = false;
		internal static bool? useWeldParallelToHeight;

		/// <summary>
		/// Returns null until cContourPlate has been assigned.
		/// </summary>
		public ModelObject Part()
		{
			return cContourPlate;
		}


		/// <summary>
		/// Registration happens before any JSON value is read, so the connection points at this
		/// object even if reading later throws.
		/// </summary>
		public KnifePlate(Connection conn, JsonNamedValue jSpObj)
		{
			connection = conn;
			connection.knifePlate = this;
			isParallelToHeight = jSpObj.GetBool("is_parallel_to_height", false);
			connection.Part = Part;
			connection.lGetBoltedParts.Add(GetBoltedParts);
			// Read Values
			iId = jSpObj.GetInt("id");

			JsonNamedValue joWeld;

			// QWeld 1 - Web/ Bedding
			joWeld = jSpObj.GetNamedValue("secondary_web_weld_id");
			if(joWeld != null)
				cWebWeld = new QWeld(joWeld);

			// QWeld 2 - Top Fange
			joWeld = jSpObj.GetNamedValue("secondary_top_flange_weld_id");
			if (joWeld != null)
				cTopFlangeWeld = new QWeld(joWeld);

			// QWeld 3 - Bottom Flange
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

					// Same ordering key as the end plate contour; a repeated iId - iGroupId makes
					// SortedList.Add throw ArgumentException.
					lContourPoints.Add(p.iId - p.iGroupId, p);
				}
			}

			// Defaults to the connection's end plate material, is overridden by "material_grade"
			// when present, and is then resolved through GetMaterialName.
			sMaterialGrade = connection.cInputVars.sEndPlateMat;
			sMaterialGrade = jSpObj.GetString("material_grade", sMaterialGrade);
			sMaterialGrade = InputVariables.GetMaterialName(sMaterialGrade);

			sPlateName = jSpObj.GetString("plate_name", sPlateName);
		}

		public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts
			, QBolts qBolts, string partType, string beamType, bool isMainPart)
		{
			// Answers only "KnifePlate" requests and ignores all others.
			if (partType != "KnifePlate")
				return;

			// A plate that was never created is logged and aborts with VelnotoException.
			if (cContourPlate == null)
			{
				connection.LogError("Could not find knife plate to bolt.", Log.ErrLevel.Error, Log.PartType.KnifePlate, iId);
				throw new VelnotoException();
			}

			// Builds the part from qBolts, where the end plate uses beambolts.cBolts. No HSS
			// orientation flag is set.
			BoltedPart part = qBolts.GetBoltedPart(cContourPlate, Log.PartType.KnifePlate, qBolts.cBoltedPart.eHoleType, false);

			part.dPartThickness = dPlateThickness;
			part.cCenterPoint = cContourPlate.GetCoordinateSystem().Origin;
			part.bMainPart = isMainPart;
			partsList.Add(part);
		}

	}
}
