/*
 * Turns one angle's JSON settings into a Tekla angle beam and answers geometric questions about
 * that beam once it exists. The constructor reads the settings and shares the main space with the
 * owning connection through `cClawAngleGroup.connection`. `Insert` asks `GetPlacement` for the
 * plane, rotation, depth and endpoint order, inserts the beam, then applies the phase from
 * `GetPhase` and the part numbering and commits them with `Modify`. `GetThickness`,
 * `GetCenterPoint` and `GetInnerCornerPoint` read profile properties from `cBeam`, so they only
 * give real results after `Insert` has run. A static counter, shared by all instances, numbers the
 * beam labels.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Geometry3d;
using Velnoto.json;

namespace Velnoto
{
	public class ClawAngle
	{
		/// <summary>
		/// The numeric values match the "anglepos 0..3" notes in `GetPlacement`: RightTop is 0,
		/// LeftTop is 1, RightBot is 2 and LeftBot is 3.
		/// </summary>
		public enum AnglePos { RightTop = 0, LeftTop, RightBot, LeftBot };

		public ClawAngleGroup cClawAngleGroup;
		/// <summary>
		/// Set once by the constructor and only read by `GetPlacement`, where it picks the switch
		/// branch; a value outside the four named members throws there.
		/// </summary>
		AnglePos eAnglePos;

		public int iId;

		public string sAngleProfile;

		public double dLength;

		public bool bHeightToSecondary;
		public double dOffset;

		public double dMainSpace;
		public double dActualMainSpace;
		public double dMainBolt1VertOffset;
		public double dMainBolt1HorizOffset;
		public double dMainBottomEdgeDist;
		public double dMainHorizEdgeDist;
		public QWeld cMainWeld;
		public bool bMainWeldTopRight;
		public bool bMainWeldBottomLeft;

		public double dSecondarySpace;
		public Part cEffectiveSecondary;
		public double dSecondaryBottomEdgeDist;
		public double dSecondaryHorizEdgeDist;
		public QWeld cSecondaryWeld;
		public bool bSecondaryWeldTopRight;
		public bool bSecondaryWeldBottomLeft;

		public Beam cBeam;

		public Vector cOutVec;
		public Vector cUpVec;
		public Point cStartPoint;
		public Point cEndPoint;

		public bool bMainFieldBolted;
		public bool bSecondaryFieldBolted;

		/// <summary>
		/// Static, so every `ClawAngle` shares it, and nothing here resets it; labels keep counting
		/// up across connections for the life of the process.
		/// </summary>
		static int angleNumber = 0;

		/// <summary>
		/// Stays null unless the JSON "contour" list has exactly two entries.
		/// </summary>
		public List<JsonContourPoint> lContourPoints;

		public ClawAngle(ClawAngleGroup group, json.JsonNamedValue jAngleObj, AnglePos position)
		{
			cClawAngleGroup = group;
			eAnglePos = position;

			iId = jAngleObj.GetInt("id", 0, 1);

			sAngleProfile = jAngleObj.GetString("angle_profile", string.Empty, 1);
			// The stored profile is whatever `VelnotoConnUtils.GetProfile` returns for the raw
			// JSON string, not the raw string itself.
			sAngleProfile = VelnotoConnUtils.GetProfile(sAngleProfile);

			dLength = jAngleObj.GetDouble("length", 0.0, 1);

			var sDirection = jAngleObj.GetString("direction", string.Empty, 1);
			// Only the exact string "HeightToMain" gives false; a missing or empty "direction"
			// reads as an empty string and so gives true.
			bHeightToSecondary = sDirection != "HeightToMain";
			// `dOffset` and `dSecondarySpace` are both read from the same "secondary_space" key,
			// so they always start equal.
			dOffset = jAngleObj.GetDouble("secondary_space", 0.0, 1);

			// The first angle built while the connection's main space is still 0.0 reads
			// "main_space" and stores it on the connection, and later angles reuse that value. If
			// the first angle reads 0.0 as well, the next angle reads its own value.
			if (group.connection.dMainSpace == 0.0)
			{
				dMainSpace = jAngleObj.GetDouble("main_space", 0.0, 1);
				group.connection.dMainSpace = dMainSpace;
			}
			else
			{
				dMainSpace = group.connection.dMainSpace;
			}

			// A main space at or below the tolerance is raised to the tolerance for
			// `dActualMainSpace`; for example, a "main_space" of 0 gives exactly
			// `MAIN_OFFSET_TOLERANCE`. `dMainSpace` itself keeps the value read.
			if (dMainSpace > Constants.ANGLES.MAIN_OFFSET_TOLERANCE)
			{
				dActualMainSpace = dMainSpace;
			}
			else
			{
				dActualMainSpace = Constants.ANGLES.MAIN_OFFSET_TOLERANCE;

				// The connection is told that the tolerance replaced the main space; this is only
				// written in the clamped case.
				cClawAngleGroup.connection.dMainOffsetTolerance = Constants.ANGLES.MAIN_OFFSET_TOLERANCE;
			}

			dMainBolt1VertOffset = jAngleObj.GetDouble("main_bolt1_vert_offset", 0.0, 1);
			dMainBolt1HorizOffset = jAngleObj.GetDouble("main_bolt1_horiz_offset", 0.0, 1);

			dMainBottomEdgeDist = jAngleObj.GetDouble("main_bottom_edge_dist", 0.0, 1);
			dMainHorizEdgeDist = jAngleObj.GetDouble("main_horiz_edge_dist", 0.0, 1);

			// The weld is built only when "main_weld_id" is present; otherwise `cMainWeld` stays
			// null and `GetPhase` skips its shop-weld rule.
			var jMain_weld = jAngleObj.GetNamedValue("main_weld_id", 1);
			if (jMain_weld != null)
				cMainWeld = new QWeld(jMain_weld);

			bMainWeldTopRight = jAngleObj.GetBool("main_weld_top_right", false, 1);
			bMainWeldBottomLeft = jAngleObj.GetBool("main_weld_bottom_left", false, 1);

			dSecondarySpace = jAngleObj.GetDouble("secondary_space", 0.0, 1);

			dSecondaryBottomEdgeDist = jAngleObj.GetDouble("secondary_bottom_edge_dist", 0.0, 1);
			dSecondaryHorizEdgeDist = jAngleObj.GetDouble("secondary_horiz_edge_dist", 0.0, 1);

			// As with the main weld: if the key is absent, `cSecondaryWeld` stays null and the
			// first rule in `GetPhase` never applies.
			var jSecondary_weld = jAngleObj.GetNamedValue("secondary_weld_id", 1);
			if (jSecondary_weld != null)
				cSecondaryWeld = new QWeld(jSecondary_weld);

			bSecondaryWeldTopRight = jAngleObj.GetBool("secondary_weld_top_right", false, 1);
			bSecondaryWeldBottomLeft = jAngleObj.GetBool("secondary_weld_bottom_left", false, 1);

			bMainFieldBolted = jAngleObj.GetBool("main_field_bolt", false, 1);
			bSecondaryFieldBolted = jAngleObj.GetBool("secondary_field_bolt", false, 1);

			// Contour
			List<json.JsonNamedValue> jListContour = jAngleObj.GetList("contour", -1);
			// Any other count, including one or three points, leaves `lContourPoints` null rather
			// than partly filled.
			if (jListContour != null && jListContour.Count == 2)
			{
				lContourPoints = new List<JsonContourPoint>();

				lContourPoints.Add(new JsonContourPoint(jListContour[0]));
				lContourPoints.Add(new JsonContourPoint(jListContour[1]));
			}
		}

		/// <summary>
		/// Copies the three position enums and both endpoints onto the beam. `beamClass` is only
		/// written back through `refpos`; nothing here sets the beam's class.
		/// </summary>
		void SetBeamPositionAndPoints(Beam beam, Position.PlaneEnum plane, Position.RotationEnum rotation, Position.DepthEnum depth, Point start, Point end, string beamClass, ref string refpos)
		{
			beam.Position.Plane = plane;
			beam.Position.Rotation = rotation;
			beam.Position.Depth = depth;
			beam.StartPoint = start;
			beam.EndPoint = end;
			refpos = beamClass;
		}

		/// <summary>
		/// The profile, material, position and label are set before `Insert()`. The phase and part
		/// numbering are applied afterwards and committed with `Modify()`, so the beam is written
		/// to the model twice.
		/// </summary>
		public void Insert(QBeam fillerBeam, LineSegment lineSegment)
		{
			if (fillerBeam == null)
				throw new ArgumentNullException("fillerBeam");

			if (lineSegment == null)
				throw new ArgumentNullException("lineSegment");

			// Keeps the filler's out vector so later code can read it from this angle;
			// `GetPlacement` reads it again from `fillerBeam` directly.
			cOutVec = fillerBeam.OutVector;

			cBeam = new Beam { Name = "ANGLE" };

			cBeam.Profile.ProfileString = sAngleProfile;
			cBeam.Material.MaterialString = cClawAngleGroup.connection.cInputVars.sAngleMat;

			var placementInformation = GetPlacement(fillerBeam, lineSegment);
			var refpos = placementInformation.Item6;
			// Item6 is passed both as `beamClass` and as the `ref refpos`, so `refpos` ends
			// holding the same placement tag `GetPlacement` returned.
			SetBeamPositionAndPoints(cBeam, placementInformation.Item1, placementInformation.Item2, placementInformation.Item3, placementInformation.Item4, placementInformation.Item5, placementInformation.Item6, ref refpos);

			// These record the endpoint order `GetPlacement` chose, which may be `Point2` to
			// `Point1`, not necessarily the segment's own order.
			cStartPoint = cBeam.StartPoint;
			cEndPoint = cBeam.EndPoint;

			// The label uses the counter before it is incremented, so the first angle of the
			// process is "Angle0".
			cBeam.SetLabel("Angle" + angleNumber);
			angleNumber++;
			cBeam.Insert();

			var phase = GetPhase();
			// When `GetPhase` finds no phase, the numbering lookups below fall back to phase 1.
			var phaseNumber = 1;
			if (phase != null)
			{
				cBeam.SetPhase(phase);
				phaseNumber = phase.PhaseNumber;
			}
			cBeam.PartNumber.Prefix = cClawAngleGroup.connection.cInputVars.GetAnglePrefix(phaseNumber);
			cBeam.PartNumber.StartNumber = cClawAngleGroup.connection.cInputVars.GetAngleStartNumber(phaseNumber);
			cBeam.Modify();
		}
		/// <summary>
		/// Right positions use LEFT/FRONT/FRONT when the direction is HeightToMain and
		/// RIGHT/TOP/FRONT otherwise; left positions use RIGHT/BACK/BEHIND or LEFT/BELOW/BEHIND.
		/// Endpoint order depends on the signs of the filler out vector. For RightTop and LeftBot
		/// with HeightToMain, `Point1` to `Point2` is kept when X and Y are both negative or both
		/// non-negative, and is swapped otherwise. RightBot and LeftTop invert that rule, and
		/// `bHeightToSecondary` inverts it again.
		/// </summary>
		private Tuple<Position.PlaneEnum, Position.RotationEnum, Position.DepthEnum, Point, Point, string> GetPlacement(QBeam fillerBeam, LineSegment lineSegment)
		{
			if (fillerBeam == null)
				throw new ArgumentNullException("fillerBeam");

			if (lineSegment == null)
				throw new ArgumentNullException("lineSegment");

			Position.PlaneEnum plane = Position.PlaneEnum.RIGHT;
			Position.RotationEnum rotation = Position.RotationEnum.TOP;
			Position.DepthEnum depth = Position.DepthEnum.FRONT;
			Point start = lineSegment.Point1;
			Point end = lineSegment.Point2;
			string refpos = string.Empty;

			// A component of exactly zero takes the same branch as a positive one, because every
			// test below is "< 0".
			var filler_outvec_x = fillerBeam.OutVector.X;
			var filler_outvec_y = fillerBeam.OutVector.Y;

			switch (eAnglePos)
			{
				// Example: out vector (1, -1, 0) with `bHeightToSecondary` true takes the y<0,
				// x>=0 path and gives RIGHT/TOP/FRONT, starting at `Point1` and ending at
				// `Point2`.
				case AnglePos.RightTop:
					{
						// right top: anglepos 0
						// anglepos 0: y < 0, x < 0;
						if (filler_outvec_y < 0)
						{
							if (filler_outvec_x < 0)
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.FRONT;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									// The `refpos` tags only name the quadrant and position; this
									// method writes them into the result but never reads them.
									refpos = "Y<0X<0RightTop";
								}
								else
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.TOP;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X<0RightTop";
								}
							}
							// anglepos 0: y < 0, x > 0;
							else
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.FRONT;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X>0RightTop";
								}
								else
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.TOP;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X>0RightTop";
								}
							}

						}
						// anglepos 0: y > 0, x < 0;
						else if (filler_outvec_x < 0)
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.FRONT;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X<0RightTop";
							}
							else
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.TOP;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X<0RightTop";
							}
						}
						// anglepos 0: y > 0, x > 0;
						else
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.FRONT;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X>0RightTop";
							}
							else
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.TOP;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X>0RightTop";
							}
						}
					}
					break;
				// Each quadrant here uses the opposite endpoint order to the same quadrant under
				// RightTop, while the plane, rotation and depth stay the same.
				case AnglePos.RightBot:
					{
						// anglepos 2: y < 0, x < 0;
						if (filler_outvec_y < 0)
						{
							if (filler_outvec_x < 0)
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.FRONT;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X<0RightBot";
								}
								else
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.TOP;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X<0RightBot";
								}
							}
							// anglepos 2: y < 0, x > 0;
							else
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.FRONT;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X>0RightBot";
								}
								else
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.TOP;
									depth = Position.DepthEnum.FRONT;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X>0RightBot";
								}
							}
						}
						// anglepos 2: y > 0, x < 0;
						else if (filler_outvec_x < 0)
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.FRONT;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X<0RightBot";
							}
							else
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.TOP;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X<0RightBot";
							}
						}
						// anglepos 2: y > 0, x > 0;
						else
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.FRONT;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X>0RightBot";
							}
							else
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.TOP;
								depth = Position.DepthEnum.FRONT;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X>0RightBot";
							}
						}
					}
					break;
				// Same endpoint pattern as RightBot, but with the left-hand plane, rotation and
				// depth choices and depth BEHIND.
				case AnglePos.LeftTop:
					{
						// anglepos 1: y < 0, x < 0;
						if (filler_outvec_y < 0)
						{
							if (filler_outvec_x < 0)
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.BACK;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X<0LeftTop";
								}
								else
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.BELOW;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X<0LeftTop";
								}
							}
							// anglepos 1: y < 0, x > 0;
							else
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.BACK;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X>0LeftTop";
								}
								else
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.BELOW;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X>0LeftTop";
								}
							}
						}
						// anglepos 1: y > 0, x < 0;
						else if (filler_outvec_x < 0)
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.BACK;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X<0LeftTop";
							}
							else
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.BELOW;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X<0LeftTop";
							}
						}
						// anglepos 1: y > 0, x > 0;
						else
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.BACK;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X>0LeftTop";
							}
							else
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.BELOW;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X>0LeftTop";
							}
						}
					}
					break;
				// Same endpoint pattern as RightTop, with the left-hand position choices.
				case AnglePos.LeftBot:
					{
						// anglepos 3: y < 0, x < 0;
						if (filler_outvec_y < 0)
						{
							if (filler_outvec_x < 0)
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.BACK;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X<0LeftBot";
								}
								else
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.BELOW;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X<0LeftBot";
								}
							}
							// anglepos 3: y < 0, x > 0;
							else
							{
								if (bHeightToSecondary == false)
								{
									plane = Position.PlaneEnum.RIGHT;
									rotation = Position.RotationEnum.BACK;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point2;
									end = lineSegment.Point1;
									refpos = "Y<0X>0LeftBot";
								}
								else
								{
									plane = Position.PlaneEnum.LEFT;
									rotation = Position.RotationEnum.BELOW;
									depth = Position.DepthEnum.BEHIND;
									start = lineSegment.Point1;
									end = lineSegment.Point2;
									refpos = "Y<0X>0LeftBot";
								}
							}
						}
						// anglepos 3: y > 0, x < 0;
						else if (filler_outvec_x < 0)
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.BACK;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X<0LeftBot";
							}
							else
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.BELOW;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X<0LeftBot";
							}
						}
						// anglepos 3: y > 0, x > 0;
						else
						{
							if (bHeightToSecondary == false)
							{
								plane = Position.PlaneEnum.RIGHT;
								rotation = Position.RotationEnum.BACK;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point1;
								end = lineSegment.Point2;
								refpos = "Y>0X>0LeftBot";
							}
							else
							{
								plane = Position.PlaneEnum.LEFT;
								rotation = Position.RotationEnum.BELOW;
								depth = Position.DepthEnum.BEHIND;
								start = lineSegment.Point2;
								end = lineSegment.Point1;
								refpos = "Y>0X>0LeftBot";
							}
						}
						break;
					}
				default:
					// Reached only for a value outside the four named positions, for example an
					// `AnglePos` cast from the integer 4.
					throw new InvalidOperationException(string.Format("Unsupported AnglePos: {0}", eAnglePos));
			}

			return new Tuple<Position.PlaneEnum, Position.RotationEnum, Position.DepthEnum, Point, Point, string>(plane, rotation, depth, start, end, refpos);
		}
		/// <summary>
		/// Rules are checked in order and the first match decides. A secondary shop weld takes the
		/// filler beam's phase; a main shop weld takes the main beam's phase; a field-bolted main
		/// side takes the filler beam's phase; anything else takes the main beam's phase. If the
		/// chosen part's `GetPhase` returns false, the result is null and no later rule is tried.
		/// </summary>
		public Phase GetPhase()
		{
			Phase anglePhase = null;
			if (cSecondaryWeld != null && cSecondaryWeld.bShopWeld)
			{
				anglePhase = new Phase();
				if (cClawAngleGroup.connection.fillerBeam.Part.GetPhase(out anglePhase))
				{
					return anglePhase;
				}
				else
				{
					return null;
				}
			}

			if (cMainWeld != null && cMainWeld.bShopWeld)
			{
				anglePhase = new Phase();
				if (cClawAngleGroup.connection.mainBeam.Part.GetPhase(out anglePhase))
				{
					return anglePhase;
				}
				else
				{
					return null;
				}
			}

			if (bMainFieldBolted)
			{
				anglePhase = new Phase();
				if (cClawAngleGroup.connection.fillerBeam.Part.GetPhase(out anglePhase))
				{
					return anglePhase;
				}
				else
				{
					return null;
				}
			}
			anglePhase = new Phase();
			if (cClawAngleGroup.connection.mainBeam.Part.GetPhase(out anglePhase))
			{
				return anglePhase;
			}
			else
			{
				return null;
			}
		}
		public double GetThickness(bool atSecondary)
		{
			double thickness = 0;
			if (cBeam != null)
			{
				// The XOR picks flange 1 when `atSecondary` differs from `bHeightToSecondary` and
				// flange 2 when they match. For example, `bHeightToSecondary` true and
				// `atSecondary` true selects FLANGE_THICKNESS_2.
				if (atSecondary ^ bHeightToSecondary)
				{
					cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_1", ref thickness);
				}
				else
				{
					cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_2", ref thickness);
				}
			}
			// Before `Insert`, `cBeam` is null and the result is 0.
			return thickness;
		}

		/// <summary>
		/// Needs `Insert` to have set `cBeam`. The point lies from the beam's coordinate origin by
		/// half of (width minus flange 1) against the local Z axis, and half of (height minus
		/// flange 2) against local Y. For example, width 100, height 80 and both flanges 10 give
		/// offsets of 45 and 35.
		/// </summary>
		public Point GetCenterPoint()
		{
			var coordinateSystem = cBeam.GetCoordinateSystem();
			// X cross Y gives the local Z direction of the beam's coordinate system, normalised so
			// the offsets below are in model length units.
			var normal = coordinateSystem.AxisX.Cross(coordinateSystem.AxisY).GetNormal();

			double flange1 = 0;
			cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_1", ref flange1);
			double flange2 = 0;
			cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_2", ref flange2);
			double width = 0;
			cBeam.GetReportProperty("PROFILE.WIDTH", ref width);
			double height = 0;
			cBeam.GetReportProperty("PROFILE.HEIGHT", ref height);

			var x = (width - flange1) * 0.5;
			var y = (height - flange2) * 0.5;

			return coordinateSystem.Origin + -x * normal + -y * coordinateSystem.AxisY.GetNormal();
		}

		/// <summary>
		/// Like `GetCenterPoint`, but each offset is half the size minus the whole flange
		/// thickness, not half of (size minus thickness). For example, width 100 and flange 1 of 10
		/// give 40 instead of 45, so this point sits half a flange thickness further toward the
		/// origin on each axis.
		/// </summary>
		public Point GetInnerCornerPoint()
		{
			var coordinateSystem = cBeam.GetCoordinateSystem();
			var normal = coordinateSystem.AxisX.Cross(coordinateSystem.AxisY).GetNormal();

			double flange1 = 0;
			cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_1", ref flange1);
			double flange2 = 0;
			cBeam.GetReportProperty("PROFILE.FLANGE_THICKNESS_2", ref flange2);
			double width = 0;
			cBeam.GetReportProperty("PROFILE.WIDTH", ref width);
			double height = 0;
			cBeam.GetReportProperty("PROFILE.HEIGHT", ref height);

			var x = width * 0.5 - flange1;
			var y = height * 0.5 - flange2;

			return coordinateSystem.Origin + -x * normal + -y * coordinateSystem.AxisY.GetNormal();
		}
	}
}
