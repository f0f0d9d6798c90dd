/*
 * Trims a filler angle beam a set distance short of the main member, then, if needed, lifts or
 * lowers the angle so it sits flat on one face of the gusset plate. The constructor reads the id,
 * setback and slope-cut mode from a JSON object. CutOffAngleBeam inserts a fitting plane on the
 * angle. When the angle's end is a "Single Angle" component, it passes each plate bolted or welded
 * to the angle to checkOtherEndBeam, which decides whether the angle may move and whether the
 * connection is marked revised.
 */
using System;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Model.Operations;
using T3D = Tekla.Structures.Geometry3d;
using Velnoto.json;
using Log = Velnoto.Log;
using _System = System;
using System.Linq;
using System.Globalization;

namespace Velnoto
{
	public class AngleBeamPreps
	{
        /// <summary>
        /// Distance from the centre-line intersection point to the cut plane, applied as a multiple
        /// of the filler's OutVector.
        /// </summary>
        public double dSetback;

		private int iId = -1;
		private SlopedBehavior eSlopeCut;
		private Connection cConnection;
		private T3D.Point pCenterCutoff;
		private T3D.Point pRefPoint;

		public AngleBeamPreps(Connection conn, JsonNamedValue jAngleBeamPrepsObj)
		{
			cConnection = conn;

			// A null or non-object node is logged and thrown before any field but the connection
			// is set.
			if (jAngleBeamPrepsObj == null || jAngleBeamPrepsObj.Type != JValueType.jobject)
			{
				string message = String.Format(CultureInfo.InvariantCulture, "Beam preps object improperly formatted in component.");
				cConnection.LogError(message, Log.ErrLevel.Error, Log.PartType.BeamPrep, -1);
				throw new VelnotoException();
			}
			
			iId = jAngleBeamPrepsObj.GetInt("id");
			dSetback = jAngleBeamPrepsObj.GetDouble("setback");
			string sSlope = jAngleBeamPrepsObj.GetString("slope_cut");
			// Any slope_cut text other than exactly "SquareToFiller" selects SquareToMain.
			if (sSlope == "SquareToFiller")
				eSlopeCut = SlopedBehavior.SquareToFiller;
			else
				eSlopeCut = SlopedBehavior.SquareToMain;
		}

		public void CutOffAngleBeam(GussetPlate gussetPlate)
		{
			double dPlateThickness = gussetPlate.dPlateThickness;
			// Without a column_conn node, or with a type naming neither flange nor web, the plane
			// lookup uses ColumnWeb.
			JsonNamedValue jGussetConnectionJsonObj = cConnection.jConnObj.GetNamedValue("gusset_id").GetNamedValue("column_conn");
			ConnType eColConnType = ConnType.ColumnWeb;

			if (jGussetConnectionJsonObj != null)
			{
				string sGussetConnectionType = jGussetConnectionJsonObj.GetString("type");
				if (sGussetConnectionType.Contains("Column Flange"))
					eColConnType = ConnType.ColumnFlange;
				else if (sGussetConnectionType.Contains("Column Web"))
					eColConnType = ConnType.ColumnWeb;
			}
			T3D.GeometricPlane gpIntersectionPlane = cConnection.GetIntersectionPlane(cConnection.mainBeam, cConnection.fillerBeam.OutVector, eColConnType);
			pRefPoint = T3D.Intersection.LineToPlane(cConnection.fillerBeam.CenterLine, gpIntersectionPlane);
			Fitting cFitting = new Fitting();
			cFitting.Plane = new Plane();
			// For example, a setback of 12.7 with a unit OutVector puts the cut plane 12.7 beyond
			// the reference point along the filler.
			pCenterCutoff = pRefPoint + (T3D.Point)(cConnection.fillerBeam.OutVector * dSetback);
            cFitting.Plane.Origin = pCenterCutoff;

			// SquareToMain takes the plane axes from the main beam, so the cut is square to the
			// main member and not to the angle.
			if (eSlopeCut == SlopedBehavior.SquareToMain)
			{
				cFitting.Plane.AxisY = cConnection.UpMain;
				cFitting.Plane.AxisX = cConnection.RightOnMain;
			}
			else
			{
				cFitting.Plane.AxisY = cConnection.fillerBeam.UpVector;
				cFitting.Plane.AxisX = cConnection.fillerBeam.RightVector;
			}

			cFitting.Father = cConnection.fillerBeam.Part;
			if (!cFitting.Insert())
			{
				string message = String.Format(CultureInfo.InvariantCulture, "Could not Insert() Fitting to cut off beam in CutOffAngleBeam.");
				cConnection.LogError(message, Log.ErrLevel.Error, Log.PartType.AngleBeamPrep, iId);
				throw new VelnotoException();
			}

			// Selects the user property for the connected end, such as Velnoto2ConnType when
			// TrueDirection is set.
			int endNumber = cConnection.fillerBeam.TrueDirection ? 2 : 1;
			string sComponentCode = string.Empty;
			// Moving stays true unless checkOtherEndBeam finds a component plate at least as thick
			// as the gusset.
			bool moving = true;
			bool gussetOverlapForAngle = false;

			// Bounds are taken before any move and give the Z offsets used below.
			Solid angleSolid = cConnection.fillerBeam.Part.GetSolid(Solid.SolidCreationTypeEnum.NORMAL);
			T3D.Point pMinAngle = angleSolid.MinimumPoint;
			T3D.Point pMaxAngle = angleSolid.MaximumPoint;

			if (cConnection.fillerBeam.Part.GetUserProperty(String.Format(CultureInfo.InvariantCulture,"Velnoto{0}ConnType", endNumber), ref sComponentCode)
				&& sComponentCode.StartsWith("Single Angle", true, CultureInfo.InvariantCulture))
			{
				
                Part pOtherPart;

				bool gussetOverlap = false;
				ModelObjectEnumerator moeBolts = cConnection.fillerBeam.Part.GetBolts();
				ModelObjectEnumerator moeWelds = cConnection.fillerBeam.Part.GetWelds();

				// Bolted parts are scanned first, and welds only if no bolted component plate was
				// found; the first plate that checkOtherEndBeam accepts ends the scan.
				while (moeBolts.MoveNext())
				{
					pOtherPart = (moeBolts.Current as BoltGroup).PartToBeBolted;
					if (checkOtherEndBeam(pOtherPart, gussetPlate, ref moving, ref gussetOverlapForAngle))
					{
						gussetOverlap = true;
						break;
					}
				}
				if (!gussetOverlap)
				{
					while (moeWelds.MoveNext())
					{
						pOtherPart = (moeWelds.Current as Weld).SecondaryObject as Part;
						if (checkOtherEndBeam(pOtherPart, gussetPlate, ref moving, ref gussetOverlapForAngle))
							break;
					}
				}
			}

			if (moving)
			{
				//Check for angle needing to sit at bottom of plate
			
				T3D.Vector vUp = (T3D.Vector)cConnection.fillerBeam.UpVector;
				// An up vector with zero Z gives no side to move to, so the normal of the
				// coordinate system's X and Y axes is used instead.
				if (cConnection.fillerBeam.UpVector.Z == 0.0)
                {
                    vUp = cConnection.fillerBeam.CoordSystem.AxisX.Cross(cConnection.fillerBeam.CoordSystem.AxisY).GetNormal();
                }

				//make sure it knows which side to move to
			if (vUp.Z > 0.0 && Math.Round(pMinAngle.Z, 2, MidpointRounding.AwayFromZero) !=
				Math.Round((dPlateThickness / 2) , 2, MidpointRounding.AwayFromZero))
				{
					// Upward-facing angle: its lowest point is moved to +t/2; with t = 20 and
					// minimum Z = 3, the shift is +7. Bolts are modified after the move, and the
					// angleMoved flag is raised only while the move runs.
					VelnotoConnection.angleMoved = true;
					Operation.MoveObject(cConnection.fillerBeam.Part, new T3D.Vector(0, 0, (-pMinAngle.Z + dPlateThickness / 2)));
                    VelnotoConnection.angleMoved = false;
					foreach (BoltGroup b in cConnection.fillerBeam.Part.GetBolts())
						b.Modify();
					VelnotoConnection.Connresult = true;
				}
				else if (vUp.Z < 0.0 && Math.Round(pMaxAngle.Z, 2, MidpointRounding.AwayFromZero) !=
				-Math.Round((dPlateThickness / 2), 2, MidpointRounding.AwayFromZero))
				{
					VelnotoConnection.angleMoved = true;
					// Downward-facing angle: its highest point is moved to -t/2; with t = 20 and
					// maximum Z = -4, the shift is -6.
					Operation.MoveObject(cConnection.fillerBeam.Part, new T3D.Vector(0, 0, (-pMaxAngle.Z - dPlateThickness / 2)));
					VelnotoConnection.angleMoved = false;
					foreach (BoltGroup b in cConnection.fillerBeam.Part.GetBolts())
						b.Modify();
					VelnotoConnection.Connresult = true;
				}
			}
			if (gussetOverlapForAngle)
			{
				VelnotoConnection.Connresult = false; //conn is revised
				VelnotoConnection.currentConn.SetUserProperty("VelnotoRevised", "True");

			}
		}

		/// <summary>
		/// Returns true only for a contour plate, other than the gusset itself, that carries a
		/// VelnotoComponent property. Its WIDTH and the gusset thickness are compared to two
		/// decimals: thicker blocks the move and sets redCone, equal blocks the move only, and
		/// thinner flags the other plate's connection.
		/// </summary>
		public bool checkOtherEndBeam(Part part, GussetPlate gussetPlate, ref bool mover, ref bool  redCone)
        {
            bool otherPartChecked = false;
            double gussetPlateThk = gussetPlate.dPlateThickness;
			string id = string.Empty;
			if (part != null && part is ContourPlate && !part.Identifier.Equals(gussetPlate.cPlate.Identifier) &&
				part.GetUserProperty("VelnotoComponent", ref id))
			{
				double otherEndThk = 0;
				part.GetReportProperty("WIDTH", ref otherEndThk);
				if (Math.Round(otherEndThk, 2) > Math.Round(gussetPlateThk, 2))
				{
                    mover = false;
					redCone = true;
                }
				else if (Math.Round(otherEndThk, 2) < Math.Round(gussetPlateThk, 2))
				{
					// The VelnotoComponent property holds the GUID of the connection that owns the
					// other plate.
					Tekla.Structures.Model.Connection conn = cConnection.model.cModel.SelectModelObject(cConnection.model.cModel.GetIdentifierByGUID(id))
						as Tekla.Structures.Model.Connection;
					var requested = string.Empty;
					conn.SetUserProperty("VelnotoCheckRevised", 3);
					conn.GetDynamicStringProperty("VelnotoWrongRequest", ref requested);
					string message = "affected by another connection on " + DateTime.UtcNow.ToUniversalTime().ToString("u", CultureInfo.InvariantCulture)
						+ " by " + Tekla.Structures.TeklaStructuresInfo.GetCurrentUser() + "\r\n";
					// Earlier request text is kept, and each new line is appended after it.
					if (!String.IsNullOrEmpty(requested))
					{
						message = requested + "\r\n" + message;
					}
					conn.SetDynamicStringProperty("VelnotoWrongRequest", message);
					conn.Modify();
				}
				else
                {
					mover = false; //do not move
                }
                otherPartChecked = true;
			}
            return otherPartChecked;
		}

	}
}
