/*
 * Builds direct-weld connections between a secondary beam's flanges and either a stiffener plate
 * or the main part, configured from one JSON object. The constructor reads the weld presets, hole
 * dimensions and 1-based stiffener positions for each flange. WeldTopFlange and WeldBottomFlange
 * then work on each flange that has a weld preset. If the stiffener face lies beyond the cutoff
 * plane, they first trim the beam back to it. They then cut a weld-access hole, using a temporary
 * contour plate as a boolean cut, and weld the flange edge to the chosen plane. WeldBeams cuts the
 * same kind of holes on a given plane without trimming or welding, and GetCircleIntersections is
 * the planar helper the flange methods use to find where a hole's arc meets its straight edges.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Line = Tekla.Structures.Geometry3d.Line;
using Plane = Tekla.Structures.Model.Plane;
using Point = Tekla.Structures.Geometry3d.Point;
using Velnoto.json;

namespace Velnoto 
{ 	
	/*************************************************/
	/*                  C l a s s                    */
	/*     To create Direct Weld Connections         */
	/*************************************************/
	public class DirectWeld
	{
		/// <summary>
		/// Stiffener list that the 0-based positions below index into; may be null, in which case
		/// TopStiffener and BottomStiffener return null and a flange weld that names a stiffener
		/// position from 0 to 3 throws.
		/// </summary>
		private StiffenerGroup cStiffenerGroup;
		/// <summary>
		/// Read from the "id" key, 0 when absent, and passed with every logged error or warning
		/// from this class.
		/// </summary>
		public int iId;
		/// <summary>
		/// Top-flange weld preset; null when "top_weld_id" does not resolve, which makes
		/// WeldTopFlange return at once and WeldBeams skip the top hole.
		/// </summary>
		public QWeld cTopWeld;
		/// <summary>
		/// Radius of the rounded end of the top weld-access hole; defaults to 0 like every
		/// dimension read in the constructor.
		/// </summary>
		public double dTopRadius;
		/// <summary>
		/// Depth below the top flange's underside, measured vertically, of the hole's straight
		/// lower edge (topEdge and uppWeldPoint).
		/// </summary>
		public double dTopHoleEdgeHeight;
		/// <summary>
		/// Vertical drop of the arc centre below the top flange's underside; also added to the
		/// flange thickness in the trimming cut heights.
		/// </summary>
		public double dTopHoleDownPos;
		/// <summary>
		/// Distance along OutVector from the flange point to the outermost tip of the arc.
		/// </summary>
		public double dTopHoleEdgeOffset;
		/// <summary>
		/// Distance along OutVector at which the hole leaves the underside of the top flange.
		/// </summary>
		public double dTopHoleFlangeOffset;
		/// <summary>
		/// Edge-line angles fed to Math.Cos and Math.Sin, so in radians; when both are 0 the
		/// tangent construction replaces the angled lines.
		/// </summary>
		public double dTopHoleUpperAngle;
		public double dTopHoleLowerAngle;
		/// <summary>
		/// 0-based index of the stiffener the top flange welds to; -1 (the default and the value
		/// for an absent or 0 JSON entry) and any value of 4 or more mean weld to the main part
		/// instead.
		/// </summary>
		public int iTopStiffenerPos = -1;
		/// <summary>
		/// Bottom-flange weld preset; null skips the bottom flange in WeldBottomFlange and
		/// WeldBeams.
		/// </summary>
		public QWeld cBottomWeld;
		public double dBottomRadius;
		public double dBottomHoleEdgeHeight;
		/// <summary>
		/// Vertical rise of the bottom arc centre above the bottom flange's inner face, the
		/// counterpart of dTopHoleDownPos.
		/// </summary>
		public double dBottomHoleUpPos;
		public double dBottomHoleEdgeOffset;
		public double dBottomHoleFlangeOffset;
		public double dBottomHoleUpperAngle;
		public double dBottomHoleLowerAngle;
		/// <summary>
		/// Same 0-based rule as iTopStiffenerPos, for the bottom flange.
		/// </summary>
		public int iBottomStiffenerPos = -1;
		/// <summary>
		/// Owning connection: used for logging, for its skew flag and angle, and for the back plane
		/// of its beam preps.
		/// </summary>
		private Connection cConnection;
		// *************************************** //
		// ***************     
		public DirectWeld(Connection conn, JsonNamedValue jDirectWeldObj, StiffenerGroup stiffenerGroup)
		{
			// Stored before validation so the error below can be logged through the connection.
			cConnection = conn;
			JsonNamedValue jTopWeldPreset;
			JsonNamedValue jBottomWeldPreset;
			// A missing or non-object value is fatal: the error is logged and a VelnotoException
			// ends construction. iId has not been read yet, so the log carries its default of 0.
			if (jDirectWeldObj == null || jDirectWeldObj.Type != JValueType.jobject)
			{
				string logMsg = string.Format(CultureInfo.InvariantCulture, "DirectWeld object improperly formatted in component.");
				cConnection.LogError(logMsg, Log.ErrLevel.Error, Log.PartType.DirectWeld, iId);
                throw new VelnotoException();
            }

			cStiffenerGroup = stiffenerGroup;
			iId = jDirectWeldObj.GetInt("id", 0);
			// A top preset is built only when this lookup returns a value; otherwise cTopWeld
			// stays null.
			jTopWeldPreset = jDirectWeldObj.GetNamedValue("top_weld_id", 1);
			if (jTopWeldPreset != null)
			{
				cTopWeld = new QWeld(jTopWeldPreset);
			}
			// JSON positions are 1-based; subtracting 1 gives the list index, so 1 becomes 0 and
			// an absent key (default 0) becomes -1, the no-stiffener value.
			iTopStiffenerPos = jDirectWeldObj.GetInt("top_stiffener_position", 0) - 1;
			dTopRadius = jDirectWeldObj.GetDouble("top_radius", 0);
			dTopHoleEdgeHeight = jDirectWeldObj.GetDouble("top_hole_edge_height", 0);
			dTopHoleDownPos = jDirectWeldObj.GetDouble("top_hole_down_pos", 0);
			dTopHoleEdgeOffset = jDirectWeldObj.GetDouble("top_hole_edge_offset", 0);
			dTopHoleFlangeOffset = jDirectWeldObj.GetDouble("top_hole_flange_offset", 0);
			dTopHoleUpperAngle = jDirectWeldObj.GetDouble("top_hole_upper_angle", 0);
			dTopHoleLowerAngle = jDirectWeldObj.GetDouble("top_hole_lower_angle", 0);

			// Bottom values are read with the same keys pattern and defaults as the top ones.
			jBottomWeldPreset = jDirectWeldObj.GetNamedValue("bottom_weld_id", 1);
			if (jBottomWeldPreset != null)
			{
				cBottomWeld = new QWeld(jBottomWeldPreset);
			}
			// Same 1-based to 0-based conversion as the top position.
			iBottomStiffenerPos = jDirectWeldObj.GetInt("bottom_stiffener_position", 0) - 1;
			dBottomRadius = jDirectWeldObj.GetDouble("bottom_radius", 0);
			dBottomHoleEdgeHeight = jDirectWeldObj.GetDouble("bottom_hole_edge_height", 0);
			dBottomHoleUpPos = jDirectWeldObj.GetDouble("bottom_hole_up_pos", 0);
			dBottomHoleEdgeOffset = jDirectWeldObj.GetDouble("bottom_hole_edge_offset", 0);
			dBottomHoleFlangeOffset = jDirectWeldObj.GetDouble("bottom_hole_flange_offset", 0);
			dBottomHoleUpperAngle = jDirectWeldObj.GetDouble("bottom_hole_upper_angle", 0);
			dBottomHoleLowerAngle = jDirectWeldObj.GetDouble("bottom_hole_lower_angle", 0);
		}
		// *************************************** //         
		// Get Stiffeners
		public Stiffener TopStiffener()
		{
			// Returns null when there is no group or the position is negative; a non-negative
			// position is used directly, so it must be a valid index into lStiffeners.
			if (cStiffenerGroup != null && iTopStiffenerPos >= 0) 
			{
				return cStiffenerGroup.lStiffeners[iTopStiffenerPos];
			}
			return null;
		}
		public Stiffener BottomStiffener()
		{
			// Same rule as TopStiffener, applied to the bottom position.
			if (cStiffenerGroup != null && iBottomStiffenerPos >= 0)
			{
				return cStiffenerGroup.lStiffeners[iBottomStiffenerPos];
			}
			return null;
		}
		// *************************************** //
		// Weld Top Flange
		public void WeldTopFlange(ModelObject mainObject, QBeam beam, GeometricPlane intersectionPlane, GeometricPlane cutoffPlane)
		{
			// Without a top weld preset nothing is trimmed, cut or welded for the top flange.
			if (cTopWeld == null)
				return;
			// Positions 0 to 3 weld to a stiffener plate's outer face after optional trimming; any
			// other value, including -1, welds to mainObject on intersectionPlane and skips
			// trimming.
			GeometricPlane weldingPlane;      //plane of the flange-plate to be welded to
			ModelObject weldingPart;
			// ********** Pre Step: Cut flange-plate in the secundary beam ********** //
			if (iTopStiffenerPos >= 0 && iTopStiffenerPos < 4) 
			{
				// Gap handed unchanged to each VelnotoConnUtils.CutPart call in this branch.
				int chamferGap = 4;
				// A valid position with no group or an empty slot is fatal: it is logged as an
				// error and thrown, because the weld has nothing to attach to.
				if (cStiffenerGroup == null || (cStiffenerGroup.lStiffeners[iTopStiffenerPos]) == null) 
				{
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Could not find stiffener to weld top flange to.");
					cConnection.LogError(logMsg, Log.ErrLevel.Error, Log.PartType.DirectWeld, iId);
                    throw new VelnotoException();
                }
				// The stiffener's plate becomes the part welded to, and its outer face the plane
				// on which all later points are measured.
				weldingPart = cStiffenerGroup.lStiffeners[iTopStiffenerPos].cPlate;
				weldingPlane = cStiffenerGroup.lStiffeners[iTopStiffenerPos].cOuterPlane;
				//Modify weldinp plane-normal to puint towards beam-part
				if (weldingPlane.Normal.Dot(beam.OutVector) < 0) 
				{
					// Normalize with a signed length rescales to unit length and, for -1, reverses
					// the normal, so afterwards it never points against beam.OutVector; the first
					// cuts below use its negation as their normal.
					weldingPlane.Normal.Normalize(-1);
				} else {
					weldingPlane.Normal.Normalize(1);
				}

				// Points where the top flange line meets the stiffener face and the cutoff plane;
				// their order along OutVector decides whether the beam must be trimmed.
				Point partIntersection = Intersection.LineToPlane(beam.TopLine, weldingPlane);
				Point cutoffPartIntersection = Intersection.LineToPlane(beam.TopLine, cutoffPlane);
				// Trimming runs only when the stiffener face lies further out along OutVector than
				// the cutoff point; otherwise the block is skipped and only the hole and weld
				// follow.
				if (beam.OutVector.Dot(new Vector(partIntersection - cutoffPartIntersection)) > 0) 
				{
					// Slope between the beam and the welding face; values within
					// BEAMS_SLOPED_ANGLE_TOLERANCE count as square and skip the slope terms.
					double slopeAngle = VelnotoConnUtils.BeamSlope(beam, weldingPlane);
					double height;
					Point cutStartPoint;
					LineSegment cutLine;
					if (Math.Abs(slopeAngle) > Constants.BEAMS_SLOPED_ANGLE_TOLERANCE)
					{	//same as [If beams are sloped-angle] in stiffener cut-off in StraightBeamBeam.cs
						// Skewed faces need a first cut along the face itself, sized from both
						// skew and slope, before the final cut square to the beam.
						if (cConnection.bSkewed)
						{	//see scenario-complex in Stiffeners.cs
							double sinSlopeAngle = Math.Abs(Math.Sin(slopeAngle));
							double sinSkewAngle = Math.Abs(Math.Sin(cConnection.dSkew));
							double cosSkewAngle = Math.Abs(Math.Cos(cConnection.dSkew));
							// Example: flange 15 plus drop 25 = 40, slope 30° (sin 0.5), skew 30°
							// (sin 0.5, cos 0.866), width 200 gives 40·0.5·0.866 + 0.5·200·0.5 =
							// 17.3 + 50 = 67.3, so height = max(67.3, 40) = 67.3.
							double cutHeight = (beam.FlangeThickness + dTopHoleDownPos) * sinSlopeAngle * cosSkewAngle + 0.5 * beam.BeamWidth * sinSkewAngle;
							height = Math.Max(cutHeight,(beam.FlangeThickness + dTopHoleDownPos));
							Vector cutNormal = -1 * weldingPlane.Normal;
							// The first cut line is centred half the height above the drop level,
							// and each end is widened by 1 + sin²(skew) so it still spans the
							// flange across the skewed face.
							Point cutStartPoint1 = partIntersection + (Point)((0.5 * height - beam.FlangeThickness - dTopHoleDownPos) * beam.UpVector);
							LineSegment cutLine1 = new LineSegment( cutStartPoint1 + (Point)((beam.RightVector * (0.5 * beam.BeamWidth * (1 + sinSkewAngle * sinSkewAngle)))), cutStartPoint1 + (Point)((beam.RightVector * (-0.5 * beam.BeamWidth * (1 + sinSkewAngle * sinSkewAngle)))) );
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, height, chamferGap);
							// ***************************** //
							cutStartPoint = partIntersection + (Point)((-1 * cutHeight * beam.OutVector)) + (Point)((-1 * (beam.FlangeThickness + dTopHoleDownPos) * beam.UpVector));
							// The final cut starts cutHeight back against OutVector and
							// flange-plus-drop below the face. Its height runs from the flange
							// level there to StartTopPoint, never less than flange plus drop.
							height = Math.Max(Distance.PointToPoint(cutStartPoint + (Point)(((beam.FlangeThickness + dTopHoleDownPos) * beam.UpVector)), beam.StartTopPoint), (beam.FlangeThickness + dTopHoleDownPos));

						} else { //same as [If beams are sloped-angle] in stiffener cut-off in StraightBeamBeam.cs
							// Sloped but square in plan: cutHeight = (flange + drop)·√(1 +
							// sin²(slope)), e.g. 40 at 30° gives 40·√1.25 ≈ 44.7.
							double sinSlopeAngle = Math.Abs(Math.Sin(slopeAngle));
							double cutHeight = (beam.FlangeThickness + dTopHoleDownPos) * Math.Sqrt(1 + sinSlopeAngle * sinSlopeAngle);

                            //Perform the first cut to get the desired slope - NOTE this assumes end-preps are OFF for a sloped intermediate beam
                            //Set the plane to cut along as the one at an angle from the centerline of the beam
                            Vector cutNormal = -1 * weldingPlane.Normal;
							// normal × RightVector lies in the welding face at right angles to the
							// beam width, so the first cut line sits half the cut height along the
							// face from the flange point.
							Point cutStartPoint1 = partIntersection + (Point)(0.5 * cutHeight * 
									(weldingPlane.Normal.Cross(beam.RightVector)));

							//Since the plane we are cutting along is at an angle from the centerline of the beam
							// we set the lines that define the plane to go from the edge of the flange to the edge
							LineSegment cutLine1 = new LineSegment(cutStartPoint1 + (Point)(beam.RightVector * (0.5 * beam.BeamWidth)), cutStartPoint1 + (Point)(beam.RightVector * (-0.5 * beam.BeamWidth)));
							// This first cut gives the flange end its slope along the welding face
							// before the square cut below.
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, cutHeight, chamferGap);
                            //Cut Start Point in Terms of the Normal of the Cut Surface
                            cutStartPoint = partIntersection + (Point)(cutHeight * (weldingPlane.Normal.Cross(beam.RightVector)));
							// The final cut starts a full cutHeight along that in-face direction;
							// its height spans from there, raised by flange plus drop, to
							// StartTopPoint, with flange plus drop as the floor.
							height = Math.Max(Distance.PointToPoint(cutStartPoint + (Point)(
									(beam.FlangeThickness + dTopHoleDownPos) * beam.UpVector), beam.StartTopPoint), (beam.FlangeThickness + dTopHoleDownPos));

						}
					} else {
						// Square but skewed: the first cut height is width·sin(skew) or flange
						// plus drop if larger, e.g. 200·0.5 = 100 against 40 gives 100.
						if (cConnection.bSkewed)
						{	//see scenario-complex in Stiffeners.cs
							double sinSkewAngle = Math.Abs(Math.Sin(cConnection.dSkew));
							double cutHeight = Math.Max(beam.BeamWidth * sinSkewAngle, (beam.FlangeThickness + dTopHoleDownPos));
							Vector cutNormal = -1 * weldingPlane.Normal;
							Point cutStartPoint1 = partIntersection + (Point)((0.5 * cutHeight - beam.FlangeThickness - dTopHoleDownPos) * beam.UpVector);
							// Across a skewed face the flange spans a longer line, width·√(1 +
							// sin²(skew)), e.g. 200·√1.25 ≈ 223.6. edgeDir, perpendicular to both
							// up and the cut normal, is the in-face direction that line runs in.
							double cutWidth = beam.BeamWidth * Math.Sqrt(1 + sinSkewAngle * sinSkewAngle);
							Vector edgeDir = beam.UpVector.Cross(cutNormal);
							LineSegment cutLine1 = new LineSegment( cutStartPoint1 + (Point)(edgeDir * (0.5 * cutWidth)), cutStartPoint1 + (Point)(edgeDir * (-0.5 * cutWidth)) );
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, cutHeight, chamferGap);
							// ***************************** //
							cutStartPoint = partIntersection + (Point)((-1 * sinSkewAngle * 0.5 * beam.BeamWidth * beam.OutVector)) + (Point)((-1 * (beam.FlangeThickness + dTopHoleDownPos) * beam.UpVector));
							height = Math.Max(Distance.PointToPoint(partIntersection + (Point)((-1 * sinSkewAngle * 0.5 * beam.BeamWidth * beam.OutVector)), beam.StartTopPoint), (beam.FlangeThickness + dTopHoleDownPos));
						} else {
							// Square and not skewed: there is no first cut. The final cut starts
							// flange plus edge height below the face point, and its height is the
							// distance to StartTopPoint, floored at flange plus edge height.
							cutStartPoint = partIntersection + (Point)((-1 * (beam.FlangeThickness + dTopHoleEdgeHeight) * beam.UpVector));
							height = Math.Max(Distance.PointToPoint(partIntersection, beam.StartTopPoint), (beam.FlangeThickness + dTopHoleEdgeHeight));
						}
					}
					// Shared final cut: a line across the full flange width, raised half the
					// height above cutStartPoint, with a normal facing back along the beam
					// (-OutVector).
					cutLine = new LineSegment(cutStartPoint + (Point)(beam.UpVector * (0.5 * height)) + (Point)((beam.RightVector * (0.5 * beam.BeamWidth))), cutStartPoint + (Point)(beam.UpVector * (0.5 * height)) + (Point)((beam.RightVector * (-0.5 * beam.BeamWidth))));
					VelnotoConnUtils.CutPart(beam.Part, cutLine, -1 * beam.OutVector, height, chamferGap);
				}
			} else {
				// No stiffener, so the flange welds to the main object on the given plane;
				// cutoffPlane is not used on this path.
				weldingPart = mainObject;
				weldingPlane = intersectionPlane;
			}

			// Both branches meet here; the hole is laid out on weldingPlane, and the back-plane
			// point anchors the hole's lower straight edge.
			Point topPartIntersection = Intersection.LineToPlane(beam.TopLine, weldingPlane);
			Point backPartIntersection = Intersection.LineToPlane(beam.TopLine, cConnection.cBeamPreps.backPlane);
			Point bottomPartIntersection = Intersection.LineToPlane(beam.BottomLine, weldingPlane);
			// edgeVector runs up the welding face from the bottom flange line to the top one, and
			// differs from UpVector when the face is inclined.
			Vector edgeVector = new Vector(topPartIntersection - bottomPartIntersection);
			edgeVector.Normalize();
			// Converts a vertical depth into a length along edgeVector: 1/cos of the angle between
			// them, e.g. 20° gives 1/0.940 ≈ 1.064, so a 15 flange becomes 15.96 along the face.
			// The face must not be parallel to the beam, or the cosine is 0.
			double shortestVectorLength = 1 / (Math.Cos(edgeVector.GetAngleBetween(beam.UpVector)));

			// ********** Step 1: Calculate desired points ********** //
			Point topFlangePoint = topPartIntersection + (Point)(-1 * beam.FlangeThickness * shortestVectorLength * edgeVector);
			//If the weld-access-hole has flat transition from top to side
			Point topEdge = topFlangePoint + (Point)(-1 * dTopHoleEdgeHeight * shortestVectorLength * edgeVector);
			// topFlangePoint is the flange underside on the face and topEdge lies an edge height
			// lower; uppWeldPoint has the same total depth but is taken on the beam-prep back
			// plane.
			Point uppWeldPoint = backPartIntersection + (Point)((-1*(beam.FlangeThickness + dTopHoleEdgeHeight)) * shortestVectorLength * edgeVector);
			// midFlangeWeldPoint is where the hole leaves the flange underside, at the flange
			// offset along OutVector.
			Point midFlangeWeldPoint = topFlangePoint + (Point)(dTopHoleFlangeOffset * beam.OutVector);
			// Arc centre: the drop down the face and edge offset minus radius along OutVector, so
			// arcMidWeldPoint, one radius further out, lands exactly at the edge offset; e.g.
			// offset 50 and radius 30 put the centre at 20 and the tip at 50.
			Point midWeldPoint = topFlangePoint + (Point)((-1 * dTopHoleDownPos * shortestVectorLength * edgeVector)) + (Point)((dTopHoleEdgeOffset - dTopRadius) * beam.OutVector);
			// The two meeting points stay null if the tangent construction finds nothing; the
			// contour then skips them.
			Point arcTopWeldPoint = null;
			Point arcBottomWeldPoint = null;
			Point arcMidWeldPoint = midWeldPoint + (Point)((dTopRadius * beam.OutVector));

			// ********** Step 2: Calculate the direction-vectors for the straight lines, and get two intersections points with the flange-edge ********** //
			if (dTopHoleUpperAngle != 0 || dTopHoleLowerAngle != 0)
			{
				// Upper edge line from midFlangeWeldPoint runs out along OutVector and tilts down
				// by sin(angle); at angle 0 it runs straight out.
				Vector upperLineVector = new Vector((Math.Cos(dTopHoleUpperAngle) * beam.OutVector) + (Point)(Math.Sin(-dTopHoleUpperAngle) * beam.UpVector)); //upper line
				Line upperLine = new Line(midFlangeWeldPoint, upperLineVector);
				// Foot of the perpendicular from the arc centre; if the foot is farther from the
				// centre than the radius, the line misses the arc.
				Point tempPoint = Projection.PointToLine(midWeldPoint, upperLine);
				double tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
				if (tempDistance > dTopRadius) 
				{
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of upper weld-access-hole could not be completed, alternative method was used.");
					cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
					// Fallback when the line misses: the point one radius straight above the
					// centre, reported as a warning rather than an error.
					arcTopWeldPoint = midWeldPoint + (Point)(dTopRadius * beam.UpVector);
				} else {
					// The line meets the arc √(R² − d²) from the foot, e.g. R 35, d 21 gives √784
					// = 28; the minus sign takes the meeting point against the line's direction.
					arcTopWeldPoint = tempPoint +  (Point)(-1 * (Math.Sqrt(dTopRadius	* dTopRadius	- tempDistance*tempDistance)) * upperLineVector);
				}
				// Lower edge line starts at uppWeldPoint, runs out and tilts up by sin(lower
				// angle), and is met by the arc in the same way.
				Vector lowerLineVector = new Vector((Math.Cos(dTopHoleLowerAngle) * beam.OutVector) + (Point)(Math.Sin(dTopHoleLowerAngle) * beam.UpVector));	//lower line
				Line lowerLine = new Line(uppWeldPoint, lowerLineVector);
				tempPoint = Projection.PointToLine(midWeldPoint, lowerLine);
				tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
				if (tempDistance > dTopRadius) 
				{
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of upper weld-access-hole could not be completed, alternative method was used.");
					cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
					// Fallback one radius straight below the centre.
					arcBottomWeldPoint = midWeldPoint + (Point)(-1 * dTopRadius * beam.UpVector);
				} else {
					arcBottomWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dTopRadius	* dTopRadius	- tempDistance*tempDistance)) * lowerLineVector) ;
				}

			} else {

				//The flange-edge is another possible intersecting geometry
				Vector clearanceVector = new Vector(midWeldPoint - midFlangeWeldPoint);
				// The circle with the centre–midFlangeWeldPoint segment as diameter meets the arc
				// circle at the tangent points from midFlangeWeldPoint, so the upper edge runs
				// tangent into the arc. GetCircleIntersections uses only X and Y, so this assumes
				// the hole's plane is parallel to global XY.
				List<Point> possibles = GetCircleIntersections(midWeldPoint, midFlangeWeldPoint  + (Point)(0.5 * clearanceVector), dTopRadius, 0.5 * clearanceVector.GetLength());
				if (possibles.Count > 0) 
				{
					// Of the up to two tangent points, the one with the largest absolute X is
					// kept; an empty list leaves arcTopWeldPoint null.
					possibles = possibles.OrderBy(p => Math.Abs(p.X)).ToList();
					arcTopWeldPoint = possibles.Last();
				}

				//The midline is also another possible intersecting geometry
				clearanceVector = new Vector(midWeldPoint - uppWeldPoint);
				// The same tangent construction from uppWeldPoint gives the lower meeting point.
				possibles = GetCircleIntersections(midWeldPoint, uppWeldPoint   + (Point)(0.5 * clearanceVector), dTopRadius, 0.5 * clearanceVector.GetLength());

				if (possibles.Count > 0) 
				{
					possibles = possibles.OrderBy(p => Math.Abs(p.X)).ToList();
					arcBottomWeldPoint = possibles.Last();
				}
			}


			// ********** Step 3: Weld - access - hole ********** //
			Point beamEdgePointFirst = topFlangePoint + (Point)(-1 * beam.OutVector);
			// Two points one unit back against OutVector, level with the flange underside and the
			// edge, close the contour.
			Point sideEdgePointFirst = topEdge + (Point)(-1 * beam.OutVector);

			// Contour order: flange exit, upper meeting point, arc tip, lower meeting point,
			// back-plane point, then the two closing points.
			ContourPlate weldAccessHole = new ContourPlate();
			weldAccessHole.AddContourPoint(new ContourPoint(midFlangeWeldPoint, null));
			if(arcTopWeldPoint != null) 
			{
				// Points within 0.1 of their neighbour are dropped, so a meeting point that
				// coincides with the flange exit or the arc tip adds no zero-length edge.
				if (Distance.PointToPoint(midFlangeWeldPoint, arcTopWeldPoint) > 0.1)
				{
					weldAccessHole.AddContourPoint(new ContourPoint(arcTopWeldPoint, null));
				}
			}
			// CHAMFER_ARC_POINT makes the contour run through an arc at this point between its
			// neighbours, giving the rounded end of the hole.
			weldAccessHole.AddContourPoint(new ContourPoint(arcMidWeldPoint, new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
			if(arcBottomWeldPoint != null) {
				if (Distance.PointToPoint(arcMidWeldPoint, arcBottomWeldPoint) > 0.1) 
				{
					weldAccessHole.AddContourPoint(new ContourPoint(arcBottomWeldPoint, null));
				}
			}
			weldAccessHole.AddContourPoint(new ContourPoint(uppWeldPoint, null));
			weldAccessHole.AddContourPoint(new ContourPoint(sideEdgePointFirst, null));
			weldAccessHole.AddContourPoint(new ContourPoint(beamEdgePointFirst, null));

			// Cut-body settings for a plate that exists only to feed the boolean below.
			weldAccessHole.Name ="CUTPART";
			weldAccessHole.Material.MaterialString = "ANTIMATERIAL";
			// Plate thickness is twice K1 rounded up to a whole number, e.g. K1 25.4 → 50.8 →
			// "BL51", centred on the contour by the MIDDLE depth setting.
			int k1 = (int)Math.Ceiling(beam.K1Value * 2);
			weldAccessHole.Profile.ProfileString = string.Format(CultureInfo.InvariantCulture, "BL{0}", k1);
			weldAccessHole.Class = "BlOpCl";
			weldAccessHole.Position.Depth = Position.DepthEnum.MIDDLE;
			weldAccessHole.Position.Plane = Position.PlaneEnum.MIDDLE;
			weldAccessHole.Position.Rotation = Position.RotationEnum.FRONT;
			// The plate must be in the model before it can serve as the operative part of the
			// boolean cut.
			weldAccessHole.Insert();

			BooleanPart booleanPart1 = new BooleanPart();
			booleanPart1.Father = beam.Part;
			booleanPart1.SetOperativePart(weldAccessHole);
			booleanPart1.Type = BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
			// With beam.Part as father and BOOLEAN_CUT as type, the plate's shape is subtracted
			// from the beam.
			booleanPart1.Insert();

			weldAccessHole.Delete();    // deletes the plate after the boolean-cut

			//Add flange-plate
			//Side-planes:
			Line rightFlangeWeldLine = new Line(beam.StartTopPoint + (Point)(-1 * beam.FlangeThickness * beam.UpVector) + (Point)(0.5 * beam.BeamWidth * beam.RightVector), beam.OutVector);
			Line leftFlangeWeldLine = new Line(beam.StartTopPoint + (Point)(-1 * beam.FlangeThickness * beam.UpVector) + (Point)(-0.5 * beam.BeamWidth * beam.RightVector), beam.OutVector);
			LineSegment curveLineSegment = new LineSegment(Intersection.LineToPlane(rightFlangeWeldLine, weldingPlane),Intersection.LineToPlane(leftFlangeWeldLine,weldingPlane));

			// The preset creates the flange weld between weldingPart and the beam along that
			// segment, after all cuts are in place.
			cTopWeld.WeldPlate(weldingPart, beam.Part, curveLineSegment, weldingPlane, beam.UpVector, beam.FlangeThickness,true,null);
		}
		// *************************************** //
		// Weld Bottom Flange
		public void WeldBottomFlange(ModelObject mainObject, QBeam beam, GeometricPlane intersectionPlane, GeometricPlane cutoffPlane)
		{
			// Bottom counterpart of WeldTopFlange: vertical offsets change sign, and BottomLine,
			// StartBottomPoint and the dBottom* values replace the top ones.
			if (cBottomWeld == null)
				return;
			GeometricPlane weldingPlane;      //plane of the flange-plate to be welded to
			ModelObject weldingPart;
			// ********** Pre Step: Cut flange-plate in the secundary beam ********** //
			if (iBottomStiffenerPos >= 0 && iBottomStiffenerPos < 4) 
			{
				int chamferGap = 4;
				// Same fatal rule as the top flange when the named stiffener is missing.
				if (cStiffenerGroup == null || (cStiffenerGroup.lStiffeners[iBottomStiffenerPos]) == null) 
				{
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Could not find stiffener to weld bottom flange to.");
					cConnection.LogError(logMsg, Log.ErrLevel.Error, Log.PartType.DirectWeld, iId);
                    throw new VelnotoException();
                }
				weldingPart = cStiffenerGroup.lStiffeners[iBottomStiffenerPos].cPlate;
				weldingPlane = cStiffenerGroup.lStiffeners[iBottomStiffenerPos].cOuterPlane;
				//Modify weldinp plane-normal to puint towards beam-part
				if (weldingPlane.Normal.Dot(beam.OutVector) < 0) 
				{
					// Same normal flip as for the top flange, so the normal never points against
					// OutVector.
					weldingPlane.Normal.Normalize(-1);
				} else {
					weldingPlane.Normal.Normalize(1);
				}

				Point partIntersection = Intersection.LineToPlane(beam.BottomLine, weldingPlane);
				Point cutoffPartIntersection = Intersection.LineToPlane(beam.BottomLine, cutoffPlane);
				// Trim only when the stiffener face lies further out along OutVector than the
				// cutoff point on the bottom flange line.
				if (beam.OutVector.Dot(new Vector(partIntersection - cutoffPartIntersection)) > 0) 
				{
					double slopeAngle = VelnotoConnUtils.BeamSlope(beam, weldingPlane);
					double height;
					Point cutStartPoint;
					LineSegment cutLine;
					if (Math.Abs(slopeAngle) > Constants.BEAMS_SLOPED_ANGLE_TOLERANCE) 
					{	//same as [If beams are sloped-angle] in stiffener cut-off in StraightBeamBeam.cs
						if (cConnection.bSkewed)
						{	//see scenario-complex in Stiffeners.cs
							double sinSlopeAngle = Math.Abs(Math.Sin(slopeAngle));
							double sinSkewAngle = Math.Abs(Math.Sin(cConnection.dSkew));
							double cosSkewAngle = Math.Abs(Math.Cos(cConnection.dSkew));
							// Same sizing as the top flange, with the rise above the bottom flange
							// in place of the top drop.
							double cutHeight = (beam.FlangeThickness + dBottomHoleUpPos) * sinSlopeAngle * cosSkewAngle + 0.5 * beam.BeamWidth * sinSkewAngle;
							height = Math.Max(cutHeight,(beam.FlangeThickness + dBottomHoleUpPos));
							Vector cutNormal = -1 * weldingPlane.Normal;
							// The first cut is centred above the flange at flange plus rise minus
							// half the height, the upward counterpart of the top case.
							Point cutStartPoint1 = partIntersection + (Point)((beam.FlangeThickness + dBottomHoleUpPos - 0.5 * height) * beam.UpVector);
							LineSegment cutLine1 = new LineSegment( cutStartPoint1 + (Point)((beam.RightVector * (0.5 * beam.BeamWidth * (1 + sinSkewAngle * sinSkewAngle)))), cutStartPoint1 + (Point)((beam.RightVector * (-0.5 * beam.BeamWidth * (1 + sinSkewAngle * sinSkewAngle)))) );
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, height, chamferGap);
							// ***************************** //
							cutStartPoint = partIntersection + (Point)((-1 * cutHeight * beam.OutVector)) + (Point)((beam.FlangeThickness + dBottomHoleUpPos) * beam.UpVector);
							// The final height is measured from the flange level at cutStartPoint
							// to StartBottomPoint, floored at flange plus rise.
							height = Math.Max(Distance.PointToPoint(cutStartPoint + (Point)((-1*(beam.FlangeThickness + dBottomHoleUpPos) * beam.UpVector)), beam.StartBottomPoint), (beam.FlangeThickness + dBottomHoleUpPos));

						} else { //same as [If beams are sloped-angle] in stiffener cut-off in StraightBeamBeam.cs
							double sinSlopeAngle = Math.Abs(Math.Sin(slopeAngle));
							double cutHeight = (beam.FlangeThickness + dBottomHoleUpPos) * Math.Sqrt(1 + sinSlopeAngle * sinSlopeAngle);

                            //Perform the first cut to get the desired slope - NOTE this assumes end-preps are OFF for a sloped intermediate beam
                            //Set the plane to cut along as the one at an angle from the centerline of the beam
                            Vector cutNormal = -1 * weldingPlane.Normal;
							// A negative half-height along normal × RightVector is the counterpart
							// of the top case's positive offset.
							Point cutStartPoint1 = partIntersection + (Point)(-0.5 * cutHeight * 
									(weldingPlane.Normal.Cross(beam.RightVector)));                            

                            //Since the plane we are cutting along is at an angle from the centerline of the beam
                            // we set the lines that define the plane to go from the edge of the flange to the edge
                            LineSegment cutLine1 = new LineSegment(cutStartPoint1 + (Point)(beam.RightVector * (0.5 * beam.BeamWidth)), cutStartPoint1 + (Point)(beam.RightVector * (-0.5 * beam.BeamWidth)));
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, cutHeight, chamferGap);
                            //Cut Start Point in Terms of the Normal of the Cut Surface
                            cutStartPoint = partIntersection + (Point)(-cutHeight * (weldingPlane.Normal.Cross(beam.RightVector)));
							
							height = Math.Max(Distance.PointToPoint(cutStartPoint + (Point)(
									-1 * (beam.FlangeThickness + dBottomHoleUpPos) * beam.UpVector), beam.StartBottomPoint), (beam.FlangeThickness + dBottomHoleUpPos));                            

                        }
					} else {
						if (cConnection.bSkewed)
						{	//see scenario-complex in Stiffeners.cs
							double sinSkewAngle = Math.Abs(Math.Sin(cConnection.dSkew));
							// Example: width 200 at skew 30° gives max(100, flange + rise).
							double cutHeight = Math.Max(beam.BeamWidth * sinSkewAngle, (beam.FlangeThickness + dBottomHoleUpPos));
							Vector cutNormal = -1 * weldingPlane.Normal;
							Point cutStartPoint1 = partIntersection + (Point)((beam.FlangeThickness + dBottomHoleUpPos - 0.5 * cutHeight) * beam.UpVector);
							double cutWidth = beam.BeamWidth * Math.Sqrt(1 + sinSkewAngle * sinSkewAngle);
							Vector edgeDir = beam.UpVector.Cross(cutNormal);
							LineSegment cutLine1 = new LineSegment( cutStartPoint1 + (Point)(edgeDir * (0.5 * cutWidth)), cutStartPoint1 + (Point)(edgeDir * (-0.5 * cutWidth)) );
							VelnotoConnUtils.CutPart(beam.Part, cutLine1, cutNormal, cutHeight, chamferGap);
							// ***************************** //
							cutStartPoint = partIntersection + (Point)((-1 * sinSkewAngle * 0.5 * beam.BeamWidth * beam.OutVector)) + (Point)(((beam.FlangeThickness + dBottomHoleUpPos) * beam.UpVector));
							height = Math.Max(Distance.PointToPoint(partIntersection + (Point)((-1 * sinSkewAngle * 0.5 * beam.BeamWidth * beam.OutVector)), beam.StartBottomPoint), (beam.FlangeThickness + dBottomHoleUpPos));
						} else {
							// The unskewed square case uses the hole edge height, not the rise,
							// for both the start point and the minimum height.
							cutStartPoint = partIntersection + (Point)(((beam.FlangeThickness + dBottomHoleEdgeHeight) * beam.UpVector));
							height = Math.Max(Distance.PointToPoint(partIntersection, beam.StartBottomPoint), (beam.FlangeThickness + dBottomHoleEdgeHeight));
						}
					}
					// The final line is lowered half the height from cutStartPoint, the
					// counterpart of the top flange's raised line.
					cutLine = new LineSegment(cutStartPoint + (Point)(beam.UpVector * (-0.5 * height)) + (Point)((beam.RightVector * (0.5 * beam.BeamWidth))), cutStartPoint + (Point)(beam.UpVector * (-0.5 * height)) + (Point)((beam.RightVector * (-0.5 * beam.BeamWidth))));
					VelnotoConnUtils.CutPart(beam.Part, cutLine, -1 * beam.OutVector, height, chamferGap);
				}
			} else {
				// Outside positions 0 to 3, the flange welds to mainObject on intersectionPlane
				// and cutoffPlane is not used.
				weldingPart = mainObject;
				weldingPlane = intersectionPlane;
			}

			Point topPartIntersection = Intersection.LineToPlane(beam.TopLine, weldingPlane);
			Point bottomPartIntersection = Intersection.LineToPlane(beam.BottomLine, weldingPlane);
			// Back-plane point taken on the bottom flange line, for the upper straight edge of
			// this hole.
			Point backPartIntersection = Intersection.LineToPlane(beam.BottomLine, cConnection.cBeamPreps.backPlane);
			Vector edgeVector = new Vector(topPartIntersection - bottomPartIntersection);
			edgeVector.Normalize();
			double shortestVectorLength = 1 / (Math.Cos(edgeVector.GetAngleBetween(beam.UpVector)));

			// ********** Step 1: Calculate desired points ********** //
			Point bottomFlangePoint = bottomPartIntersection + (Point)((beam.FlangeThickness ) * shortestVectorLength * edgeVector);
			//If the weld-access-hole has flat transition from top to side
			Point topEdge = bottomFlangePoint + (Point)(dBottomHoleEdgeHeight * shortestVectorLength * edgeVector);
			// Points run up the face from the bottom flange: its inner face, edge height above it,
			// and the same total height on the back plane.
			Point uppWeldPoint = backPartIntersection + (Point)((beam.FlangeThickness + dBottomHoleEdgeHeight) * shortestVectorLength * edgeVector);
			Point midFlangeWeldPoint = bottomFlangePoint + (Point)(dBottomHoleFlangeOffset * beam.OutVector);
			// Arc centre raised by the rise and set out by edge offset minus radius, so the arc
			// tip again lands at the edge offset.
			Point midWeldPoint = bottomFlangePoint + (Point)((dBottomHoleUpPos * shortestVectorLength * edgeVector)) + (Point)((dBottomHoleEdgeOffset - dBottomRadius) * beam.OutVector);
			Point arcTopWeldPoint = null;
			Point arcBottomWeldPoint = null;
			Point arcMidWeldPoint = midWeldPoint + (Point)((dBottomRadius * beam.OutVector));

			// ********** Step 2: Calculate the direction-vectors for the straight lines, and get two intersections points with the flange-edge ********** //
			
			if (dBottomHoleUpperAngle != 0 || dBottomHoleLowerAngle != 0)
			{
				// Lower edge line from midFlangeWeldPoint rises by sin(lower angle) as it runs out
				// from the flange.
				Vector lowerLineVector = new Vector((Math.Cos(dBottomHoleLowerAngle) * beam.OutVector) + (Point)(Math.Sin(dBottomHoleLowerAngle) * beam.UpVector));
				
				Line lowerLine = new Line(midFlangeWeldPoint, lowerLineVector);
				Point tempPoint = Projection.PointToLine(midWeldPoint, lowerLine);
				double tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
				if (tempDistance > dBottomRadius) {
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of lower weld-access-hole could not be completed, alternative method was used.");
					cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
					// Fallback one radius below the centre when the lower line misses the arc.
					arcBottomWeldPoint = midWeldPoint + (Point)(-dBottomRadius * beam.UpVector);
				} else {
					arcBottomWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dBottomRadius	* dBottomRadius	- tempDistance*tempDistance)) * lowerLineVector) ;
				}
				// Upper edge line from uppWeldPoint tilts down by sin(upper angle) as it runs out.
				Vector upperLineVector = new Vector((Math.Cos(dBottomHoleUpperAngle) * beam.OutVector) + (Point)(Math.Sin(-dBottomHoleUpperAngle) * beam.UpVector));
				Line upperLine = new Line(uppWeldPoint, upperLineVector);
				tempPoint = Projection.PointToLine(midWeldPoint, upperLine);
				tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
				if (tempDistance > dBottomRadius) {
					string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of lower weld-access-hole could not be completed, alternative method was used.");
					cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
					arcTopWeldPoint = midWeldPoint + (Point)(dBottomRadius * beam.UpVector);
				} else {
					arcTopWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dBottomRadius	* dBottomRadius	- tempDistance*tempDistance)) * upperLineVector);
				}

			} else {
				//The flange-edge is another possible intersecting geometry
				Vector clearanceVector = new Vector(midWeldPoint - midFlangeWeldPoint);
				// The tangent points from midFlangeWeldPoint give the lower meeting point here,
				// because the flange lies below the arc.
				List<Point> possibles = GetCircleIntersections(midWeldPoint, midFlangeWeldPoint  + (Point)(0.5 * clearanceVector), dBottomRadius, 0.5 * clearanceVector.GetLength());
				if (possibles.Count > 0) 
				{
					possibles = possibles.OrderBy(p => Math.Abs(p.X)).ToList();
					arcBottomWeldPoint = possibles.Last();
				}

				//The midline is also another possible intersecting geometry
				clearanceVector = new Vector(midWeldPoint - uppWeldPoint);
				// The tangent points from uppWeldPoint give the upper meeting point.
				possibles = GetCircleIntersections(midWeldPoint, uppWeldPoint   + (Point)(0.5 * clearanceVector), dBottomRadius, 0.5 * clearanceVector.GetLength());

				if (possibles.Count > 0) 
				{
					possibles = possibles.OrderBy(p => Math.Abs(p.X)).ToList();
					arcTopWeldPoint = possibles.Last();
				}
			}


			// ********** Step 3: Weld - access - hole ********** //
			Point beamEdgePointFirst = topEdge + (Point)(-1 * beam.OutVector);
			// Here beamEdgePointFirst sits at the edge level and sideEdgePointFirst at the flange
			// face, each one unit back against OutVector.
			Point sideEdgePointFirst = bottomFlangePoint + (Point)(-1 * beam.OutVector);

			ContourPlate weldAccessHole = new ContourPlate();

			// The contour runs from the back-plane point down through the arc to the flange exit,
			// the reverse sense of the top hole.
			weldAccessHole.AddContourPoint(new ContourPoint(uppWeldPoint, null));
			if(arcTopWeldPoint != null) 
			{
				// The 0.1 filter compares the upper meeting point with uppWeldPoint, its neighbour
				// in this order.
				if (Distance.PointToPoint(uppWeldPoint, arcTopWeldPoint) > 0.1)
				{
					weldAccessHole.AddContourPoint(new ContourPoint(arcTopWeldPoint, null));
				}
			}
			weldAccessHole.AddContourPoint(new ContourPoint(arcMidWeldPoint, new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT)));
			if(arcBottomWeldPoint != null) {
				if (Distance.PointToPoint(arcMidWeldPoint, arcBottomWeldPoint) > 0.1) 
				{
					weldAccessHole.AddContourPoint(new ContourPoint(arcBottomWeldPoint, null));
				}
			}

			weldAccessHole.AddContourPoint(new ContourPoint(midFlangeWeldPoint, null));
			weldAccessHole.AddContourPoint(new ContourPoint(sideEdgePointFirst, null));
			weldAccessHole.AddContourPoint(new ContourPoint(beamEdgePointFirst, null));

			weldAccessHole.Name ="CUTPART";
			weldAccessHole.Material.MaterialString = "ANTIMATERIAL";
			// Same thickness rule as the top hole: twice K1, rounded up.
			int k1 = (int)Math.Ceiling(beam.K1Value * 2);
			weldAccessHole.Profile.ProfileString = string.Format(CultureInfo.InvariantCulture, "BL{0}", k1);
			weldAccessHole.Class = "BlOpCl";
			weldAccessHole.Position.Depth = Position.DepthEnum.MIDDLE;
			weldAccessHole.Position.Plane = Position.PlaneEnum.MIDDLE;
			weldAccessHole.Position.Rotation = Position.RotationEnum.FRONT;
			weldAccessHole.Insert();

			BooleanPart booleanPart1 = new BooleanPart();
			booleanPart1.Father = beam.Part;
			booleanPart1.SetOperativePart(weldAccessHole);
			booleanPart1.Type = BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
			booleanPart1.Insert();

			weldAccessHole.Delete();    // deletes the plate after the boolean-cut

			//Add flange-plate
			//Side-planes:
			Line rightFlangeWeldLine = new Line(beam.StartBottomPoint + (Point)(0.5 * beam.BeamWidth * beam.RightVector), beam.OutVector);
			Line leftFlangeWeldLine = new Line(beam.StartBottomPoint + (Point)(-0.5 * beam.BeamWidth * beam.RightVector), beam.OutVector);
			LineSegment curveLineSegment = new LineSegment(Intersection.LineToPlane(rightFlangeWeldLine, weldingPlane),Intersection.LineToPlane(leftFlangeWeldLine,weldingPlane));

			// The bottom preset welds along the projected segment after the cuts.
			cBottomWeld.WeldPlate(weldingPart, beam.Part, curveLineSegment, weldingPlane, beam.UpVector, beam.FlangeThickness,true,null);
		}
		// *************************************** //
        // Weld Beams
        public void WeldBeams(ModelObject mainObject, QBeam beam, GeometricPlane intersectionPlane)
		{
			// Only cuts access holes on intersectionPlane: there is no stiffener lookup, no
			// trimming and no WeldPlate call. Nothing happens when both presets are null.
			if (cTopWeld != null || cBottomWeld != null)
			{
				Point topPartIntersection = Intersection.LineToPlane(beam.TopLine, intersectionPlane);
				Point bottomPartIntersection = Intersection.LineToPlane(beam.BottomLine, intersectionPlane);
				Vector edgeVector = new Vector(topPartIntersection - bottomPartIntersection);
				edgeVector.Normalize();
				// The face direction and slope scale are computed once and shared by the top and
				// bottom holes.
				double shortestVectorLength = 1 / (Math.Cos(edgeVector.GetAngleBetween(beam.UpVector)));
				// ********** Weld to top flange if exists ********** //
				if (cTopWeld != null) 
				{
					// ********** Step 1: Calculate desired points ********** //
					Point topFlangePoint = topPartIntersection + (Point)(-1 * beam.FlangeThickness * shortestVectorLength * edgeVector);
					//If the weld-access-hole has flat transition from top to side
					Point topEdge = topFlangePoint + (Point)(-1 * dTopHoleEdgeHeight * shortestVectorLength * edgeVector);
					// Same point layout as WeldTopFlange, except that there is no back-plane
					// point; topEdge anchors the lower edge instead.
					Point midFlangeWeldPoint = topFlangePoint + (Point)(dTopHoleFlangeOffset * beam.OutVector);
					Point midWeldPoint = topFlangePoint + (Point)((-1 * dTopHoleDownPos * shortestVectorLength * edgeVector)) + (Point)((dTopHoleEdgeOffset - dTopRadius) * beam.OutVector);
					Point arcMidWeldPoint = midWeldPoint + (Point)((dTopRadius * beam.OutVector));
					Point arcTopWeldPoint = null;
					Point arcBottomWeldPoint = null;
					if (dTopHoleUpperAngle != 0 || dTopHoleLowerAngle != 0)
					{
						Vector upperLineVector = new Vector((Math.Cos(dTopHoleUpperAngle) * beam.OutVector) + (Point)(Math.Sin(-dTopHoleUpperAngle) * beam.UpVector)); //upper line
						Line upperLine = new Line(midFlangeWeldPoint, upperLineVector);
						Point tempPoint = Projection.PointToLine(midWeldPoint, upperLine);
						double tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
						if (tempDistance > dTopRadius) {
							string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of upper weld-access-hole could not be completed, alternative method was used.");
							cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
							arcTopWeldPoint = midWeldPoint + (Point)(dTopRadius * beam.UpVector);
						} else {
							arcTopWeldPoint = tempPoint +  (Point)(-1 * (Math.Sqrt(dTopRadius	* dTopRadius	- tempDistance*tempDistance)) * upperLineVector);
						}
						Vector lowerLineVector = new Vector((Math.Cos(dTopHoleLowerAngle) * beam.OutVector) + (Point)(Math.Sin(dTopHoleLowerAngle) * beam.UpVector));	//lower line
						// The lower angled line starts at topEdge rather than at a back-plane
						// point.
						Line lowerLine = new Line(topEdge, lowerLineVector);
						tempPoint = Projection.PointToLine(midWeldPoint, lowerLine);
						tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
						if (tempDistance > dTopRadius) {
							string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of upper weld-access-hole could not be completed, alternative method was used.");
							cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
							arcBottomWeldPoint = midWeldPoint + (Point)(-1 * dTopRadius * beam.UpVector);
						} else {
							arcBottomWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dTopRadius	* dTopRadius	- tempDistance*tempDistance)) * lowerLineVector) ;
						}

					} else {
						//The edge-line is another possible intersecting geometry
						Vector clearanceVectorEdgeLine = new Vector(midWeldPoint - topEdge);
						double clearanceVectorEdgeLineLength = Distance.PointToPoint(midWeldPoint, topEdge);
						// normalD is perpendicular to the centre offset and to RightVector, so it
						// lies sideways in the hole's plane; the cross-product order picks which
						// of the two tangent points is used.
						Vector normalD = clearanceVectorEdgeLine.Cross(beam.RightVector).GetNormal();
						arcBottomWeldPoint = midWeldPoint + (Point)(-dTopRadius*dTopRadius / clearanceVectorEdgeLineLength * clearanceVectorEdgeLine.GetNormal()) 
							+ (Point)(dTopRadius * Math.Sqrt(1 - dTopRadius*dTopRadius/(clearanceVectorEdgeLineLength*clearanceVectorEdgeLineLength)) * normalD);
						//The flange-edge is another possible intersecting geometry
						Vector clearanceVectorFlangeEdgeLine = new Vector(midWeldPoint - midFlangeWeldPoint);
						double clearanceVectorFlangeEdgeLineLength = Distance.PointToPoint(midWeldPoint, midFlangeWeldPoint);
						// RightVector × offset reverses the sideways sense relative to normalD,
						// selecting the tangent point on the other side for the flange edge.
						Vector normalU = beam.RightVector.Cross(clearanceVectorFlangeEdgeLine).GetNormal();
						arcTopWeldPoint = midWeldPoint + (Point)(-dTopRadius*dTopRadius / clearanceVectorFlangeEdgeLineLength * clearanceVectorFlangeEdgeLine.GetNormal()) 
							+ (Point)(dTopRadius * Math.Sqrt(1 - dTopRadius * dTopRadius /(clearanceVectorFlangeEdgeLineLength * clearanceVectorFlangeEdgeLineLength)) * normalU);

					}

					// ********** Step 3: Weld - access - hole ********** //
					ContourPlate weldAccessHole = new ContourPlate();
					ContourPoint point1 = new ContourPoint(topFlangePoint, null);
					ContourPoint point2 = new ContourPoint(midFlangeWeldPoint, null);
					ContourPoint point3 = new ContourPoint(arcTopWeldPoint, null);
					ContourPoint point4 = new ContourPoint(arcMidWeldPoint, new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT));
					ContourPoint point5 = new ContourPoint(arcBottomWeldPoint, null);
					ContourPoint point6 = new ContourPoint(topEdge, null);
					weldAccessHole.AddContourPoint(point1);
					weldAccessHole.AddContourPoint(point2);
					weldAccessHole.AddContourPoint(point3);
					weldAccessHole.AddContourPoint(point4);
					weldAccessHole.AddContourPoint(point5);
					weldAccessHole.AddContourPoint(point6);
					weldAccessHole.Name ="CUTPART";
					weldAccessHole.Material.MaterialString = "ANTIMATERIAL";
					// The profile is fixed at BL211 here, not derived from K1 as in the flange
					// methods.
					weldAccessHole.Profile.ProfileString = "BL211";
					weldAccessHole.Class = "BlOpCl";
					weldAccessHole.Position.Depth = Position.DepthEnum.MIDDLE;
					weldAccessHole.Position.Plane = Position.PlaneEnum.MIDDLE;
					weldAccessHole.Position.Rotation = Position.RotationEnum.FRONT;
					weldAccessHole.Insert();

					BooleanPart booleanPart1 = new BooleanPart();
					booleanPart1.Father = beam.Part;
					booleanPart1.SetOperativePart(weldAccessHole);
					booleanPart1.Type = BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
					booleanPart1.Insert();

					weldAccessHole.Delete();    // deletes the plate after the boolean-cut
				}
				// ********** Weld to bottom flange if exists ********** //
				if (cBottomWeld != null) {
					// ********** Step 1: Calculate desired points ********** //
					Point bottomFlangePoint = bottomPartIntersection + (Point)((    beam.FlangeThickness) * shortestVectorLength * edgeVector);
					// Bottom hole offsets rise from the bottom flange's inner face, mirroring the
					// top hole.
					Point topEdge = bottomFlangePoint + (Point)(dBottomHoleEdgeHeight * shortestVectorLength * edgeVector);
					Point midFlangeWeldPoint = bottomFlangePoint + (Point)(dBottomHoleFlangeOffset * beam.OutVector);
					Point midWeldPoint = bottomFlangePoint + (Point)((dBottomHoleUpPos * shortestVectorLength * edgeVector)) + (Point)((dBottomHoleEdgeOffset - dBottomRadius) * beam.OutVector);
					Point arcMidWeldPoint = midWeldPoint + (Point)((dBottomRadius * beam.OutVector));
					Point arcTopWeldPoint = null;
					Point arcBottomWeldPoint = null;
					if (dBottomHoleUpperAngle != 0 || dBottomHoleLowerAngle != 0)
					{
						Vector lowerLineVector = new Vector((Math.Cos(dBottomHoleLowerAngle) * beam.OutVector) + (Point)(Math.Sin(dBottomHoleLowerAngle) * beam.UpVector));
						Line lowerLine = new Line(midFlangeWeldPoint, lowerLineVector);
						Point tempPoint = Projection.PointToLine(midWeldPoint, lowerLine);
						double tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
						if (tempDistance > dBottomRadius) {
							string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of lower weld-access-hole could not be completed, alternative method was used.");
							cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
							arcBottomWeldPoint = midWeldPoint + (Point)(-dBottomRadius * beam.UpVector);
						} else {
							arcBottomWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dBottomRadius	* dBottomRadius	- tempDistance*tempDistance)) * lowerLineVector) ;
						}
						Vector upperLineVector = new Vector((Math.Cos(dBottomHoleUpperAngle) * beam.OutVector) + (Point)(Math.Sin(-dBottomHoleUpperAngle) * beam.UpVector));
						// The upper angled line starts at topEdge.
						Line upperLine = new Line(topEdge, upperLineVector);
						tempPoint = Projection.PointToLine(midWeldPoint, upperLine);
						tempDistance = Distance.PointToPoint(tempPoint, midWeldPoint);
						if (tempDistance > dBottomRadius) {
							string logMsg = string.Format(CultureInfo.InvariantCulture, "Calculation of lower weld-access-hole could not be completed, alternative method was used.");
							cConnection.LogError(logMsg, Log.ErrLevel.Warning, Log.PartType.DirectWeld, iId);
							arcTopWeldPoint = midWeldPoint + (Point)(dBottomRadius * beam.UpVector);
						} else {
							arcTopWeldPoint = tempPoint + (Point)(-1 * (Math.Sqrt(dBottomRadius	* dBottomRadius	- tempDistance*tempDistance)) * upperLineVector);
						}

					} else {
						//The edge-line is another possible intersecting geometry
						Vector clearanceVectorEdgeLine = new Vector(midWeldPoint - topEdge);
						double clearanceVectorEdgeLineLength = Distance.PointToPoint(midWeldPoint, topEdge);
						// The cross-product orders are swapped relative to the top hole, so the
						// tangent points fall on the mirrored sides.
						Vector normalD = beam.RightVector.Cross(clearanceVectorEdgeLine).GetNormal();
						arcTopWeldPoint = midWeldPoint + (Point)(-dBottomRadius*dBottomRadius / clearanceVectorEdgeLineLength * clearanceVectorEdgeLine.GetNormal()) 
							+ (Point)(dBottomRadius * Math.Sqrt(1 - dBottomRadius*dBottomRadius/(clearanceVectorEdgeLineLength*clearanceVectorEdgeLineLength)) * normalD);
						//The flange-edge is another possible intersecting geometry
						Vector clearanceVectorFlangeEdgeLine = new Vector(midWeldPoint - midFlangeWeldPoint);
						double clearanceVectorFlangeEdgeLineLength = Distance.PointToPoint(midWeldPoint, midFlangeWeldPoint);
						Vector normalU = clearanceVectorFlangeEdgeLine.Cross(beam.RightVector).GetNormal();
						arcBottomWeldPoint = midWeldPoint + (Point)(-dBottomRadius*dBottomRadius / clearanceVectorFlangeEdgeLineLength * clearanceVectorFlangeEdgeLine.GetNormal()) 
							+ (Point)(dBottomRadius * Math.Sqrt(1 - dBottomRadius * dBottomRadius /(clearanceVectorFlangeEdgeLineLength * clearanceVectorFlangeEdgeLineLength)) * normalU);
					}


					// ********** Step 3: Weld - access - hole ********** //
					ContourPlate weldAccessHole = new ContourPlate();
					// The contour runs from topEdge through the arc to the flange exit and then
					// bottomFlangePoint.
					ContourPoint point1 = new ContourPoint(topEdge, null);
					ContourPoint point2 = new ContourPoint(arcTopWeldPoint, null);
					ContourPoint point3 = new ContourPoint(arcMidWeldPoint, new Chamfer(0, 0, Chamfer.ChamferTypeEnum.CHAMFER_ARC_POINT));
					ContourPoint point4 = new ContourPoint(arcBottomWeldPoint, null);
					ContourPoint point5 = new ContourPoint(midFlangeWeldPoint, null);
					ContourPoint point6 = new ContourPoint(bottomFlangePoint, null);
					weldAccessHole.AddContourPoint(point1);
					weldAccessHole.AddContourPoint(point2);
					weldAccessHole.AddContourPoint(point3);
					weldAccessHole.AddContourPoint(point4);
					weldAccessHole.AddContourPoint(point5);
					weldAccessHole.AddContourPoint(point6);
					weldAccessHole.Name ="CUTPART";
					weldAccessHole.Material.MaterialString = "ANTIMATERIAL";
					// Same fixed BL211 profile as the top hole.
					weldAccessHole.Profile.ProfileString = "BL211";
					weldAccessHole.Class = "BlOpCl";
					weldAccessHole.Position.Depth = Position.DepthEnum.MIDDLE;
					weldAccessHole.Position.Plane = Position.PlaneEnum.MIDDLE;
					weldAccessHole.Position.Rotation = Position.RotationEnum.FRONT;
					weldAccessHole.Insert();

					BooleanPart booleanPart1 = new BooleanPart();
					booleanPart1.Father = beam.Part;
					booleanPart1.SetOperativePart(weldAccessHole);
					booleanPart1.Type = BooleanPart.BooleanTypeEnum.BOOLEAN_CUT;
					booleanPart1.Insert();

					weldAccessHole.Delete();    // deletes the plate after the boolean-cut
				}
			}
		}
		// *************************************** //
		public static List<Point> GetCircleIntersections(Point center1, Point center2, double radius1, double radius2)
		{
			// Intersections of two circles in the global XY plane. The Z of both centres is
			// ignored and only X and Y are computed for the results. Returns an empty list when
			// the centre distance lies outside |R−r| to R+r.
			double R = radius1;
			double r = radius2;
			double x1 = center1.X;
			double y1 = center1.Y;
			double x2 = center2.X;
			double y2 = center2.Y;

			// d is the centre distance; coincident centres with equal radii pass the test below
			// and then divide by zero.
			double d = Math.Sqrt(Math.Pow((x1 - x2), 2) + Math.Pow((y1 - y2), 2));

			if(Math.Abs(R-r) <= d && d <= R+r) {
				double d2 = d*d;
				double R2 = R*R;
				double r2 = r*r;
				double R2_r2 = R2 - r2;
				// a places the chord midpoint along the centre line and b scales the half-chord.
				// Example: centres (0,0) and (25,0) with radii 30 and 25 give d 25, a 0.22 and b
				// 1.92, and the points (18, −24) and (18, 24).
				double a = R2_r2 / (2*d2);
				double b = Math.Sqrt(2 * (R2 + r2) / d2 - (R2_r2 * R2_r2) / (d2 * d2) - 1);
				double p1 = (x1 + x2) / 2 + a * (x2 - x1);
				double y = b * (y2 - y1) / 2;
				double p2 = (y1 + y2) / 2 + a * (y2 - y1);
				double x = b * (x1 - x2) / 2;
				// Coordinates are narrowed to float before the points are built.
				Point newPoint1 = new Point((float)(p1 + y), (float)(p2 + x));
				Point newPoint2 = new Point((float)(p1 - y), (float)(p2 - x));
				// When both computed points are equal, as for touching circles, only one is
				// returned.
				if (newPoint1 == newPoint2) 
				{
					return new List<Point> { newPoint1};
				}
				return new List<Point> { newPoint1 , newPoint2};
			}
			return new List<Point>();
		}
	} // Class DirectWeld
} // Namespace
