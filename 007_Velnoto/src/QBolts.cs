/*
 * Turns one JSON bolt specification into settings for a Tekla bolt group and, where the joined
 * parts need holes the group alone cannot describe, into extra hole-only bolt arrays. The
 * constructor fills two hole templates, one for parts and one for the beam. Callers build
 * BoltedPart entries from them with GetBoltedPart plus SetBoltedPartHoles, or with
 * NewSTDBoltedPart, and register them with AddBoltedPart. insertBoltParameters applies bolt,
 * washer and nut settings and inserts a group. SetBoltArrayHoles works on a group already in the
 * model, since it ends with Modify: it sorts the parts along the group's axis, gives each a hole
 * kind and bolt position, sets the group's hole sizes and per-position flags, and inserts the
 * queued hole arrays. These steps share cBolted1, cBolted2, cBoltedHole1, cBoltedHole2,
 * lSortedParts and lHoles, and they change part thicknesses and flags in place, so they only work
 * in the order SetBoltArrayHoles calls them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using T3D = Tekla.Structures.Geometry3d;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.Solid;

namespace Velnoto
{
    public class QBolts
    {
        // JSON
        public string sBoltsType;
        /// <summary>
        /// bFieldBolt chooses a site or a workshop bolt type. When isGusset is true, every slot
        /// calculation puts the slot length along X, exactly as a part with bSlotWithColumns would.
        /// </summary>
        public bool bFieldBolt, isGusset;
        /// <summary>
        /// The base that every hole size is measured from: tolerances and slot extents are always a
        /// hole dimension minus this diameter.
        /// </summary>
        public double dBoltDiameter;
        public bool bStaggerColumns, bStaggerRows;

        //Where not found use part values not beam
        public BoltedPart cBoltedPart, cBoltedBeam;

        /// <summary>
        /// The two outermost parts along the sort axis, chosen by SortBoltedParts. Their enlarged
        /// thicknesses set the group's cut length, and they become the main pair of the bolt group.
        /// </summary>
        public BoltedPart cBolted1, cBolted2;

        public bool bNeedsHoles = true;
        /// <summary>
        /// The STD default is overwritten in the constructor, where an absent or unrecognized
        /// string gives UNKNOWN, not STD.
        /// </summary>
        public HoleType cwasherHoleType = HoleType.STD;
        /// <summary>
        /// These two parts define the group's two hole kinds. Hole 1 is the first sorted part, and
        /// hole 2 is the first part found with different holes. cBoltedHole2 is still null on a new
        /// instance when no part differs, which DoBoltArrayHoles checks.
        /// </summary>
        public BoltedPart cBoltedHole1, cBoltedHole2;

        public double dwasherHoleLength, dWasheHoleWidth;
        public string sWasherType;
        /// <summary>
        /// The washer thicknesses only act as greater-than-zero switches in SetBoltParameters: far
        /// (left) drives Washer1, middle drives Washer2, near (right) drives Washer3.
        /// </summary>
        public double dWasherLength, dWasherWidth, dRightWasherThickness, dMiddleWasherThickness, dLeftWasherThickness;

        /// <summary>
        /// Hole-only arrays queued by AddBoltedPartHoleArray and AddNewHoleArray. SetBoltArrayHoles
        /// copies the main group's placement into each one and then inserts it.
        /// </summary>
        public List<BoltGroup> lHoles = new List<BoltGroup>();
        /// <summary>
        /// Every part in the joint in the order it was added. SortBoltedParts reorders them into
        /// lSortedParts.
        /// </summary>
        public List<BoltedPart> lBoltedParts = new List<BoltedPart>();
        /// <summary>
        /// Keyed by each part's signed distance along the sort axis, so the first and last entries
        /// are the outermost parts. Keys must be distinct, because SortedList.Add throws
        /// ArgumentException on a repeated key.
        /// </summary>
        public SortedList<double, BoltedPart> lSortedParts = new SortedList<double, BoltedPart>();
        /// <summary>
        /// When it is not blank, SetBoltArrayHoles writes it to BOLT_USERFIELD_1 on the bolt group.
        /// </summary>
        public string sMetricUDA = "";

        // Create bolt object from json bolt object
        public QBolts(Velnoto.json.JsonNamedValue jObj)
        {
            // Every setting is read from JSON once. The part and beam templates get separate hole
            // type, size and slot orientation but share the one hole_tolerance value, so later
            // code can read the tolerance from either template.
            sBoltsType = jObj.GetString("bolts_type");
            sMetricUDA = jObj.GetString("metric_uda");
            bFieldBolt = jObj.GetBool("field_bolt", false);
            dBoltDiameter = jObj.GetDouble("bolt_diameter");
            cBoltedPart = new BoltedPart();
            cBoltedBeam = new BoltedPart();
            cBoltedPart.dHoleTolerance = cBoltedBeam.dHoleTolerance = jObj.GetDouble("hole_tolerance");
            bStaggerColumns = jObj.GetBool("bolt_stagger_columns", false);
            bStaggerRows = jObj.GetBool("bolt_stagger_rows", false);
            // Hole type strings go through ParseHoleType, so unrecognized text becomes UNKNOWN.
            cBoltedPart.eHoleType = ParseHoleType(jObj.GetString("hole_type_in_part"));
            cBoltedPart.dHoleWidth = jObj.GetDouble("hole_width_in_part");
            cBoltedPart.dHoleLength = jObj.GetDouble("hole_length_in_part");
            cBoltedPart.bSlotWithColumns = jObj.GetBool("slot_with_columns_in_part", false);
            cBoltedBeam.eHoleType = ParseHoleType(jObj.GetString("hole_type_in_beam"));
            cBoltedBeam.dHoleWidth = jObj.GetDouble("hole_width_in_beam");
            cBoltedBeam.dHoleLength = jObj.GetDouble("hole_length_in_beam");
            cBoltedBeam.bSlotWithColumns = jObj.GetBool("slot_with_columns_in_beam", false);
            cwasherHoleType = ParseHoleType(jObj.GetString("hole_type_in_plate_washer"));
            dWasheHoleWidth = jObj.GetDouble("hole_width_in_plate_washer");
            dwasherHoleLength = jObj.GetDouble("hole_length_in_plate_washer");
            sWasherType = jObj.GetString("washer_type");
            dWasherLength = jObj.GetDouble("washer_length");
            dWasherWidth = jObj.GetDouble("washer_width");
            // JSON near, middle and far thicknesses land in the right, middle and left fields in
            // that order.
            dRightWasherThickness = jObj.GetDouble("near_washer_thickness");
            dMiddleWasherThickness = jObj.GetDouble("middle_washer_thickness");
            dLeftWasherThickness = jObj.GetDouble("far_washer_thickness");
        }

        public void AddBoltedPart(BoltedPart bpart)
        {
            // The order of adding does not matter, because SortBoltedParts orders the list by
            // position before any hole logic runs.
            lBoltedParts.Add(bpart);
        }

        public BoltedPart NewSTDBoltedPart(Tekla.Structures.Model.Part part, double thickness)
        {
            // Builds a standard round-hole part from the part template's tolerance. Width and
            // length are both diameter plus tolerance, for example 20 + 2 = 22. The part type is
            // left Unknown, and the caller's thickness is used later for cut lengths.
            return new BoltedPart
            {
                eHoleType = HoleType.STD,
                ePartType = Log.PartType.Unknown,
                eTHoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED,
                dHoleTolerance = cBoltedPart.dHoleTolerance,
                dHoleWidth = dBoltDiameter + cBoltedPart.dHoleTolerance,
                dHoleLength = dBoltDiameter + cBoltedPart.dHoleTolerance,
                cPart = part,
                dPartThickness = thickness
            };
        }

        /// <summary>
        /// Queues a site hole array that cuts this part's own holes, for parts whose holes cannot
        /// be expressed through the main group's settings.
        /// </summary>
        public void AddBoltedPartHoleArray(BoltedPart part, double dist)
        {
            BoltArray hole_array = new BoltArray();
            // Bolting the part to itself with Bolt off gives holes in that one part only, with no
            // bolt, nuts or washers.
            hole_array.PartToBeBolted = part.cPart; 
            hole_array.PartToBoltTo = part.cPart; 
            hole_array.BoltSize = dBoltDiameter;
            hole_array.BoltStandard = string.Empty;
            hole_array.Bolt = false;

            hole_array.Nut1 = false; hole_array.Nut2 = false;
            hole_array.Washer1 = false; hole_array.Washer2 = false; hole_array.Washer3 = false;
            hole_array.Hole2 = false; hole_array.Hole3 = false; hole_array.Hole4 = false; hole_array.Hole5 = false;
            hole_array.Tolerance = part.dHoleTolerance;
            if (part.RoundHoles())
            {
                hole_array.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
            }
            else
            {
                hole_array.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
            }
            // Slot extents exclude both tolerance and bolt size. With a 20 bolt, tolerance 2 and
            // hole width 26, SlottedHoleX is 26 - 2 - 20 = 4. A standard round hole of width 22
            // gives 0.
            hole_array.SlottedHoleX = part.dHoleWidth - hole_array.Tolerance - hole_array.BoltSize;
            hole_array.SlottedHoleY = part.dHoleLength - hole_array.Tolerance - hole_array.BoltSize;
            // Slotted parts always switch the special hole on. Round parts switch it on only when
            // the extra X size exceeds VelnotoConnUtils.dRoundValue.
            if (!part.RoundHoles() || hole_array.SlottedHoleX> VelnotoConnUtils.dRoundValue)
            {
                hole_array.Hole1 = true;
            } else
            {
                hole_array.Hole1 = false;
            }
            // dist is the part's signed offset from the group origin, so the cut spans that offset
            // plus the part's thickness: an offset of -15 and a thickness of 10 give 25.
            hole_array.CutLength = Math.Abs(dist) + part.dPartThickness;
            hole_array.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE;
            lHoles.Add(hole_array);
        }

        public BoltedPart GetBoltedPart(Tekla.Structures.Model.Part part, Log.PartType parttype, HoleType holeType, bool beamHole)
        {
            // Starts from the beam template or the part template, as beamHole selects, then
            // overrides the part type, hole type and model part. Hole sizes stay the template's
            // values until SetBoltedPartHoles is applied.
            BoltedPart boltedPart;
            if (beamHole)
                boltedPart = new BoltedPart(cBoltedBeam);
            else
                boltedPart = new BoltedPart(cBoltedPart);
            boltedPart.ePartType = parttype;
            boltedPart.eHoleType = holeType;
            boltedPart.cPart = part;
            return boltedPart;
        }

        public void SetBoltedPartHoles(ref BoltedPart boltedPart, HoleType holeType, bool beamHole)
        {
            // Fills in the Tekla hole type, tolerance, size and bHole1 flag for the requested hole
            // type. The tolerance always comes from the beam template, which the constructor gives
            // the same value as the part template.
            boltedPart.bSlotWithColumns = beamHole ? cBoltedBeam.bSlotWithColumns : cBoltedPart.bSlotWithColumns;
            if (holeType == HoleType.STD || holeType == default(HoleType))
            {
                // Standard or default holes are round: width and length become diameter plus
                // tolerance, and no special hole is flagged.
                boltedPart.eTHoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                boltedPart.dHoleTolerance = cBoltedBeam.dHoleTolerance;
                boltedPart.dHoleWidth = dBoltDiameter + boltedPart.dHoleTolerance;
                boltedPart.dHoleLength = dBoltDiameter + boltedPart.dHoleTolerance;
                boltedPart.bHole1 = false;
            }
            else if (holeType == HoleType.OVS)
            {
                // Oversized keeps whatever width and length the part already carries and resets
                // only the tolerance and the flag.
                boltedPart.eTHoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                boltedPart.dHoleTolerance = cBoltedBeam.dHoleTolerance;
                boltedPart.bHole1 = false;
            }
            else
            {
                // Every other hole type is decided by the beam template's hole type, not by
                // holeType. An oversized beam template produces an oversized hole with the
                // matching template's width, length 0 and bHole1 set.
                if (cBoltedBeam.eHoleType == HoleType.OVS)
                {
                    boltedPart.dHoleTolerance = cBoltedBeam.dHoleTolerance;
                    boltedPart.eTHoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                    if (beamHole)
                    {
                        boltedPart.dHoleWidth = cBoltedBeam.dHoleWidth;
                    }
                    else
                    {
                        boltedPart.dHoleWidth = cBoltedPart.dHoleWidth;
                    }
                    boltedPart.bHole1 = true;
                    boltedPart.dHoleLength = 0;
                }
                else
                {
                    // Otherwise the hole is slotted, and length and width are copied from the
                    // matching template. They are swapped when that template slots with columns,
                    // so a 22 x 50 slot becomes width 50 and length 22.
                    boltedPart.dHoleTolerance = cBoltedBeam.dHoleTolerance;
                    boltedPart.bHole1 = true;
                    boltedPart.eTHoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
                    if (beamHole)
                    {
                        if (cBoltedBeam.bSlotWithColumns)
                        {
                            boltedPart.dHoleWidth = cBoltedBeam.dHoleLength;
                            boltedPart.dHoleLength = cBoltedBeam.dHoleWidth;
                        }
                        else
                        {
                            boltedPart.dHoleLength = cBoltedBeam.dHoleLength;
                            boltedPart.dHoleWidth = cBoltedBeam.dHoleWidth;
                        }
                    }
                    else
                    {
                        if (cBoltedPart.bSlotWithColumns)
                        {
                            boltedPart.dHoleWidth = cBoltedPart.dHoleLength;
                            boltedPart.dHoleLength = cBoltedPart.dHoleWidth;
                        }
                        else
                        {
                            boltedPart.dHoleLength = cBoltedPart.dHoleLength;
                            boltedPart.dHoleWidth = cBoltedPart.dHoleWidth;
                        }
                    }

                }
            }
        }

        // Parse bolt type attribute
        public static HoleType ParseHoleType(string htype)
        {
            // Matching is exact and case-sensitive. Any other string, including null, returns
            // UNKNOWN.
            switch(htype)
            {
                case "STD":
                    return HoleType.STD;
                case "OVS":
                    return HoleType.OVS;
                case "SSL":
                    return HoleType.SSL;
                case "LSL":
                    return HoleType.LSL;
                default:
                    return HoleType.UNKNOWN;
            }
        }

        public void SetBoltParameters(BoltGroup bolts)
        {
            // Sets the group up as a real bolt with every special hole off. The hole flags are set
            // afterwards by DoBoltArrayHoles through SetBoltArrayHoles.
            bolts.Hole1 = false;
            bolts.Hole2 = false;
            bolts.Hole3 = false;
            bolts.Hole4 = false;
            bolts.Hole5 = false;
            bolts.Bolt = true;
            bolts.BoltSize = dBoltDiameter;
            bolts.BoltStandard = sBoltsType;
            if (bFieldBolt == true)
            {
                bolts.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE;
            }
            else
            {
                bolts.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
            }
            bolts.Length = 0.0;   // Don't need
            // ExtraLength: This doesn't seem to seem to have any affect; keeping it in case we need it later.
            bolts.ExtraLength = 0.0;
            bolts.ThreadInMaterial = BoltGroup.BoltThreadInMaterialEnum.THREAD_IN_MATERIAL_YES;
            bolts.Bolt = true;
            // Washers are placed only for the F436 washer type, and each one is switched on by a
            // positive thickness.
            if (sWasherType == "F436")
            {
                if (dLeftWasherThickness > 0.0)
                {
                    bolts.Washer1 = true;
                }
                else
                {
                    bolts.Washer1 = false;
                }
                if (dMiddleWasherThickness > 0.0)
                {
                    bolts.Washer2 = true;
                }
                else
                {
                    bolts.Washer2 = false;
                }
                if (dRightWasherThickness > 0.0)
                {
                    bolts.Washer3 = true;
                }
                else
                {
                    bolts.Washer3 = false;
                }
            }
            else
            {
                bolts.Washer1 = false;
                bolts.Washer2 = false;
                bolts.Washer3 = false;
            }
            // A DTI bolt standard forces the middle washer on, even when the washer type is not
            // F436 or the middle thickness is zero.
            if (sBoltsType.Contains("DTI"))
            {
                bolts.Washer2 = true;
            }
            // One nut, on one end only.
            bolts.Nut1 = true;
            bolts.Nut2 = false;
        }

        public void CopyHoleArray(BoltArray newBolts, BoltArray bolts)
        {
            // Copies placement from bolts into newBolts so that a hole-only array lines up with
            // the main group. Spacings are appended with AddBoltDistX and AddBoltDistY, so
            // newBolts must start with empty spacing lists, as the arrays created in this class
            // do.
            newBolts.CutLength = bolts.CutLength;
            newBolts.EndPointOffset = bolts.EndPointOffset;
            newBolts.StartPointOffset = bolts.StartPointOffset;
            newBolts.FirstPosition = bolts.FirstPosition;
            newBolts.SecondPosition = bolts.SecondPosition;
            newBolts.Position = bolts.Position;
            for (int i = 0; i < bolts.GetBoltDistXCount(); i++)
            {
                newBolts.AddBoltDistX(bolts.GetBoltDistX(i));
            }
            for (int i = 0; i < bolts.GetBoltDistYCount(); i++)
            {
                newBolts.AddBoltDistY(bolts.GetBoltDistY(i));
            }
        }

        public bool SortBoltedParts(CoordinateSystem coordsys)
        {
            // Rebuilds lSortedParts, picks the outermost parts as cBolted1 and cBolted2, enlarges
            // their thicknesses, then assigns hole kinds and positions through NeedsHoleArray. At
            // least one part is required: an empty list makes the index lookups throw.
            lSortedParts = new SortedList<double, BoltedPart>();
            // Y cross X points opposite the group's Z axis, so each key is a signed distance
            // through the depth of the joint.
            T3D.Vector yaxis = coordsys.AxisY.Cross(coordsys.AxisX).GetNormal();
            bool ret = false;
            double beamdist = 0.0;
            double partsdist = 0.0;
            bool gotbeam = false;
            foreach (BoltedPart part in lBoltedParts)
            {
                T3D.Vector vect = new T3D.Vector(part.cCenterPoint - coordsys.Origin);
                double dist = yaxis.Dot(vect);
                // Two parts at exactly the same distance would make this Add throw.
                lSortedParts.Add(dist, part);
                if (part.bMainPart)
                {
                    beamdist = dist;
                    gotbeam = true;
                }
                // This is a reference comparison. partsdist is set only when the beam template
                // object itself is in the list; otherwise it stays 0.
                if (part == cBoltedBeam)
                    partsdist = dist;
            }

            // This code gets the diff right if using more than 2 parts to bolt
            if (lSortedParts.Values[lSortedParts.Count - 1] == cBoltedBeam)
            {
                // When the beam template is the last entry, cBolted1 is that last part and
                // cBolted2 the first; otherwise the first part is cBolted1. Each gets 2 x
                // max(thickness, |distance|) added in place, so a thickness of 10 at distance -12
                // becomes 10 + 2 x 12 = 34.
                double holedist;
                holedist = Math.Max(lSortedParts.Values[lSortedParts.Count - 1].dPartThickness, Math.Abs(lSortedParts.Keys[lSortedParts.Count - 1]));
                cBolted1 = lSortedParts.Values[lSortedParts.Count - 1];
                cBolted1.dPartThickness += 2 * holedist;
                holedist = Math.Max(lSortedParts.Values[0].dPartThickness, Math.Abs(lSortedParts.Keys[0]));

                cBolted2 = lSortedParts.Values[0];
                cBolted2.dPartThickness += 2 * holedist;
                // ret true marks the order as reversed, unless a main part decides it below.
                ret = true;
            }
            else
            {
                double holedist;
                holedist = Math.Max(lSortedParts.Values[0].dPartThickness, Math.Abs(lSortedParts.Keys[0]));
                cBolted1 = lSortedParts.Values[0];
                cBolted1.dPartThickness += 2 * holedist;

                holedist = Math.Max(lSortedParts.Values[lSortedParts.Count - 1].dPartThickness, Math.Abs(lSortedParts.Keys[lSortedParts.Count - 1]));
                cBolted2 = lSortedParts.Values[lSortedParts.Count - 1];
                cBolted2.dPartThickness += 2 * holedist;

            }

            // When a main part is present, the order counts as reversed when the beam template
            // lies farther along the axis than the main part.
            if (gotbeam)
                ret = partsdist > beamdist;
            NeedsHoleArray(lSortedParts);
            return ret;
        }


        public bool insertBoltParameters(BoltGroup boltarray)
        {
            // Applies the bolt, washer and nut settings, then returns the result of inserting the
            // group into the model.
            SetBoltParameters(boltarray);
            return boltarray.Insert();
        }

        public bool SetBoltArrayHoles(BoltGroup boltarray, bool boltToBeam)
        {

            if (!string.IsNullOrWhiteSpace(sMetricUDA))
            {
                boltarray.SetUserProperty("BOLT_USERFIELD_1", sMetricUDA);
            }

            // Sorting comes first because the rotation flip, the cut length and the part roles all
            // depend on cBolted1, cBolted2 and the reversed result.
            CoordinateSystem coordsys = boltarray.GetCoordinateSystem();
            bool holesreversed = SortBoltedParts(coordsys);
            // If holes are reversed need to reverse rotate the bolted parts
            if (holesreversed)
            {
                // Reversing swaps BACK with FRONT and BELOW with TOP. Any other rotation is left
                // as it is.
                if (boltarray.Position.Rotation == Position.RotationEnum.BACK)
                {
                    boltarray.Position.Rotation = Position.RotationEnum.FRONT;
                }
                else if (boltarray.Position.Rotation == Position.RotationEnum.FRONT)
                {
                    boltarray.Position.Rotation = Position.RotationEnum.BACK;
                }
                else if (boltarray.Position.Rotation == Position.RotationEnum.BELOW)
                {
                    boltarray.Position.Rotation = Position.RotationEnum.TOP;
                }
                else if (boltarray.Position.Rotation == Position.RotationEnum.TOP)
                {
                    boltarray.Position.Rotation = Position.RotationEnum.BELOW;
                }
            }

            // The thicknesses were already enlarged by SortBoltedParts, and 0.2 is added on top:
            // parts at 34 and 30 give a cut length of 34.2.
            boltarray.CutLength = Math.Max(cBolted1.dPartThickness, cBolted2.dPartThickness);
            boltarray.CutLength += 0.2;

            // With boltToBeam the beam's part is the part bolted to; otherwise it is the part
            // being bolted. When neither outer part is the beam, the beam still joins and cBolted2
            // is added as an extra part.
            if (boltToBeam)
            {
                if (cBolted1.cPart == cBoltedBeam.cPart)
                {
                    boltarray.PartToBoltTo = cBolted1.cPart;
                    boltarray.PartToBeBolted = cBolted2.cPart;
                } else if (cBolted2.cPart == cBoltedBeam.cPart)
                {
                    boltarray.PartToBoltTo = cBolted2.cPart;
                    boltarray.PartToBeBolted = cBolted1.cPart;
                } else {
                    boltarray.PartToBoltTo = cBoltedBeam.cPart;
                    boltarray.PartToBeBolted = cBolted1.cPart;
                    boltarray.AddOtherPartToBolt(cBolted2.cPart);
                }
            } else
            {
                if (cBolted1.cPart == cBoltedBeam.cPart)
                {
                    boltarray.PartToBoltTo = cBolted2.cPart;
                    boltarray.PartToBeBolted = cBolted1.cPart;
                }
                else if (cBolted2.cPart == cBoltedBeam.cPart)
                {
                    boltarray.PartToBoltTo = cBolted1.cPart;
                    boltarray.PartToBeBolted = cBolted2.cPart;
                }
                else
                {
                    boltarray.PartToBoltTo = cBolted1.cPart;
                    boltarray.PartToBeBolted = cBoltedBeam.cPart;
                    boltarray.AddOtherPartToBolt(cBolted2.cPart);
                }
            }
            // Hole settings run after the roles are assigned, because DoBoltArrayHoles adds the
            // remaining parts as others by comparing against cBolted1, cBolted2 and the beam.
            DoBoltArrayHoles(boltarray, lSortedParts, holesreversed);
            foreach (BoltArray hole in lHoles)
            {
                // Hole arrays are copied and inserted only when the main group is a BoltArray, the
                // type that carries the spacings being copied.
                if (boltarray is BoltArray)
                {
                    BoltArray ba = boltarray as BoltArray;
                    CopyHoleArray(hole, ba);
                    hole.Insert();
                }
            }

            return boltarray.Modify();
        }

        public void NeedsHoleArray(SortedList<double, BoltedPart> sortedParts)
        {
            // Gives every sorted part a hole kind (iHole) and a bolt position (iBoltPos), and
            // queues separate hole arrays for parts that cannot share the group's two hole kinds.
            bool holeArray = false;
            // Counts occupied positions, starting at 2 for the first and last parts.
            int nholes = 2;
            // boltedPart is the last, outermost entry. The enumerator below starts at the first
            // entry.
            BoltedPart boltedPart = sortedParts.Values[sortedParts.Count - 1];

            // We can't have more than 5 hole groups per bolted part.
            // The first hole area is the first bolted part
            var enumerator = sortedParts.GetEnumerator();
            enumerator.MoveNext();
            cBoltedHole1 = enumerator.Current.Value;
            cBoltedHole1.iHole = 1;
            cBoltedHole1.iBoltPos = 1;

            // The last part either shares hole 1 or defines hole 2. If its slots cannot coexist
            // with hole 1, it drops to minimum size in the group and gets its own hole array for
            // its real holes.
            if (cBoltedHole1.EqualHoles(boltedPart))
            {
                boltedPart.iHole = 1;
            }
            else
            {
                boltedPart.iHole = 2;
                holeArray = true;
                cBoltedHole2 = boltedPart;
                if (BoltHolesIncompatible(cBoltedHole1, cBoltedHole2))
                {
                    cBoltedHole2.bUseMinSize = true;
                    AddBoltedPartHoleArray(sortedParts.Values[sortedParts.Count - 1], sortedParts.Keys[sortedParts.Count - 1]);
                }
            }

            // If the beam wants to be hole 3 or the second last hole put it in now
            // so that we maximise the chances of needing only one hole array
            if (cBoltedBeam.cPart != cBoltedHole1.cPart && cBoltedBeam.cPart != boltedPart.cPart)
            {
                // A beam lying between the outer parts takes a further position.
                nholes++;
                // A beam that matches hole 1 needs nothing more. If hole 2 is still free, the beam
                // claims it, with a separate hole array when it is incompatible.
                if (cBoltedHole1.EqualHoles(cBoltedBeam))
                {
                    cBoltedBeam.iHole = 1;
                }
                else if (!holeArray)
                {
                    cBoltedBeam.iHole = 2;
                    holeArray = true;
                    cBoltedHole2 = cBoltedBeam;
                    if (BoltHolesIncompatible(cBoltedHole1, cBoltedBeam))
                    {
                        int index = sortedParts.IndexOfValue(cBoltedBeam);
                        cBoltedBeam.bUseMinSize = true;
                        if (index >= 0)
                            AddBoltedPartHoleArray(sortedParts.Values[index], sortedParts.Keys[index]);
                        else
                            AddBoltedPartHoleArray(cBoltedBeam, cBoltedBeam.dPartThickness);
                    }
                }
                else if (cBoltedHole2.EqualHoles(cBoltedBeam))
                {
                    // Hole 2 is the last part here, so the beam copies its iHole of 2.
                    cBoltedBeam.iHole = boltedPart.iHole;
                    // The bolted2 may need to be smaller to fit on beam so put a hole array in - unless not possible
                    if (cBoltedHole2.bUseMinSize)
                    {
                        int index = sortedParts.IndexOfValue(cBoltedBeam);
                        cBoltedBeam.bUseMinSize = true;
                        if (index >= 0)
                            AddBoltedPartHoleArray(sortedParts.Values[index], sortedParts.Keys[index]);
                        else
                            AddBoltedPartHoleArray(cBoltedBeam, cBoltedBeam.dPartThickness);
                    }
                }
                else if (cBoltedBeam.RoundHoles() &&
                    cBoltedBeam.dHoleWidth <= cBoltedHole1.dHoleWidth && cBoltedBeam.dHoleWidth <= cBoltedHole2.dHoleWidth)
                {
                    // A round beam hole no wider than either hole kind is cut at minimum size in
                    // the group and again by its own hole array.
                    int index = sortedParts.IndexOfValue(cBoltedBeam);
                    cBoltedBeam.bUseMinSize = true;
                    if (index >= 0)
                        AddBoltedPartHoleArray(sortedParts.Values[index], sortedParts.Keys[index]);
                    else
                        AddBoltedPartHoleArray(cBoltedBeam, cBoltedBeam.dPartThickness);
                }
                else
                {
                    // Otherwise both the last part and the beam drop to minimum size, and each
                    // gets its own hole array.
                    cBoltedHole2.bUseMinSize = true;
                    AddBoltedPartHoleArray(sortedParts.Values[sortedParts.Count - 1], sortedParts.Keys[sortedParts.Count - 1]);
                    int index = sortedParts.IndexOfValue(cBoltedBeam);
                    cBoltedBeam.bUseMinSize = true;
                    if (index >= 0)
                        AddBoltedPartHoleArray(sortedParts.Values[index], sortedParts.Keys[index]);
                    else
                        AddBoltedPartHoleArray(cBoltedBeam, cBoltedBeam.dPartThickness);
                }
            }
            // Put all the rest in one hole if they are the same
            int ipos = 1;
            // ipos counts assigned positions, and the first part already holds 1. ipart is the
            // index of the entry the enumerator is on.
            int ipart = 0;
            while (enumerator.MoveNext())
            {
                BoltedPart bp = enumerator.Current.Value;
                ipart++;
                // The last entry always takes the final position. With parts at -10, 0 (the beam)
                // and 10, the beam gets position 2 and the last part gets 3.
                if (ipart == sortedParts.Count - 1)
                {
                    ipos++;
                    boltedPart.iBoltPos = ipos;
                    break;
                }

                // The beam's hole kind was settled above, so it only needs a position.
                if (bp == cBoltedBeam)
                {
                    ipos++;
                    bp.iBoltPos = ipos;
                }
                else if (nholes >= 5)
                {
                    // Positions map to Hole1 to Hole5 through SetHole. Once five are counted, a
                    // part gets its own hole array and no position.
                    AddBoltedPartHoleArray(lSortedParts.Values[ipart], lSortedParts.Keys[ipart]);
                }
                else if (cBoltedHole1.EqualHoles(bp))
                {
                    // A part matching an existing hole kind takes the next position. The first
                    // part that differs becomes hole 2.
                    bp.iHole = 1;
                    ipos++;
                    bp.iBoltPos = ipos;
                    nholes++;
                }
                else if (!holeArray)
                {
                    cBoltedHole2 = bp;
                    bp.iHole = 2;
                    ipos++;
                    bp.iBoltPos = ipos;
                    nholes++;
                    holeArray = true;
                }
                else if (cBoltedHole2.EqualHoles(bp))
                {
                    bp.iHole = 2;
                    ipos++;
                    bp.iBoltPos = ipos;
                    nholes++;
                }
                else
                {
                    // A part that matches neither hole kind gets no position, and its holes are
                    // cut by a separate array.
                    AddBoltedPartHoleArray(lSortedParts.Values[ipart], lSortedParts.Keys[ipart]);
                }
            }
        }

        public void SetHole(BoltGroup bolts, int holenum, bool val)
        {
            // Numbers outside 1 to 5, such as a part with position 0, change nothing.
            switch (holenum)
            {
                case 1:
                    bolts.Hole1 = val;
                    break;
                case 2:
                    bolts.Hole2 = val;
                    break;
                case 3:
                    bolts.Hole3 = val;
                    break;
                case 4:
                    bolts.Hole4 = val;
                    break;
                case 5:
                    bolts.Hole5 = val;
                    break;
                default:
                    break;
            }
        }
        public bool DoBoltArrayHoles(BoltGroup bolts, SortedList<double, BoltedPart> sortedParts, bool reverse)
        {
            // Chooses the group's hole settings from the one or two hole kinds, then sets each
            // positioned part's HoleN flag from the bHole1 of its kind and adds the extra parts.
            bool ret = true;
            if (cBoltedHole2 == null)
            {
                // With only hole 1, that part alone decides the group's holes.
                cBoltedHole1.bHole1 = SetBoltArrayHoleType(bolts, cBoltedHole1);
            }
            else
            {
                if (cBoltedHole1.EqualHoles(cBoltedHole2))
                {
                    // Equal hole kinds share one setting and one flag.
                    cBoltedHole2.bHole1 = cBoltedHole1.bHole1 = SetBoltArrayHoleType(bolts, cBoltedHole1);
                }
                else if ((cBoltedHole1.RoundHoles() || cBoltedHole1.bUseMinSize) &&
                    (cBoltedHole2.RoundHoles() || cBoltedHole2.bUseMinSize))
                {
                    SetRoundBoltArrayHoles(bolts, cBoltedHole1, cBoltedHole2);
                }
                else
                {
                    ret = SetSlotBoltArrayHoles(bolts, cBoltedHole1, cBoltedHole2);
                }
                   
            }
            // Only SetSlotBoltArrayHoles can clear ret, when two different slot kinds meet.
            // SetBoltArrayHoleType's result is stored as a flag, not treated as success.
            if (!ret)
            {
                throw new Exception(string.Format(
                        CultureInfo.InvariantCulture,
                        "Problem making bolt holes."));
            }

            if (reverse)
            {
                // Reversed order numbers the holes from the far end: with n = 3 positions,
                // position 1 maps to Hole3 and position 3 to Hole1.
                int n = 0;
                foreach (var v in sortedParts)
                {
                    if (v.Value.iBoltPos > 0)
                        n++;
                }
                // A bolt needs at least two positioned parts.
                if (n < 2)
                {
                    throw new Exception(string.Format(
                                CultureInfo.InvariantCulture,
                                "Problem making bolts. Less than 2 parts on bolt."));
                }
                foreach (BoltedPart part in sortedParts.Values)
                {
                    if (part.iBoltPos > 0)
                    {
                        if (part != cBolted1 && part != cBolted2 && part != cBoltedBeam)
                        {
                            bolts.AddOtherPartToBolt(part.cPart);
                        }
                        bool hole1 = false;
                        if (part.iHole == 1)
                        {
                            hole1 = cBoltedHole1.bHole1;
                        }
                        else if (part.iHole == 2)
                        {
                            hole1 = cBoltedHole2.bHole1;
                        }
                        SetHole(bolts, n + 1 - part.iBoltPos, hole1);
                    }
                }
            }
            else
            {
                // Only set the parts beyond the first 2 
                foreach (BoltedPart part in sortedParts.Values)
                {
                    // Unpositioned parts are still added as other parts, but their position 0
                    // makes SetHole do nothing.
                    if (part != cBolted1 && part != cBolted2 && part != cBoltedBeam)
                    {
                        bolts.AddOtherPartToBolt(part.cPart);
                    }
                    bool hole1 = false;
                    if (part.iHole == 1)
                    {
                        hole1 = cBoltedHole1.bHole1;
                    }
                    else if (part.iHole == 2)
                    {
                        hole1 = cBoltedHole2.bHole1;
                    }
                    SetHole(bolts, part.iBoltPos, hole1);
                }
            }
            return ret;
        }

        public bool SetBoltArrayHoleType(BoltGroup bolts, BoltedPart boltedPart)
        {
            // Sets the group's hole from a single part and returns whether that part's special
            // hole flag must be on.
            if (boltedPart.bUseMinSize)
            {
                // Minimum size gives a plain bolt-size hole, with no tolerance and no extra size.
                bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                bolts.Tolerance = 0.0;
                bolts.SlottedHoleX = 0.0;
                bolts.SlottedHoleY = 0.0;
                return false; // Entire hole needs to be bigger
            }
            else if (boltedPart.eHoleType == HoleType.STD || boltedPart.eHoleType == default(HoleType))
            {
                // Standard holes use tolerance alone: width 22 with a 20 bolt gives a tolerance of
                // 2.
                bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                bolts.Tolerance = boltedPart.dHoleWidth - dBoltDiameter;
                bolts.SlottedHoleX = 0.0;
                bolts.SlottedHoleY = 0.0;
                return false; // Entire hole needs to be bigger
            }
            else if (boltedPart.eHoleType == HoleType.OVS)
            {
                // Oversized holes put the extra size in SlottedHoleX with zero tolerance: width 24
                // with a 20 bolt gives 4.
                bolts.Tolerance = 0.0;
                bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                bolts.SlottedHoleX = boltedPart.dHoleWidth - dBoltDiameter;
                bolts.SlottedHoleY = 0.0;
                return true; // Entire hole could be bigger
            }
            else
            {
                bolts.Tolerance = 0.0;
                bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
                // Column slots or a gusset put the slot length along X; otherwise it runs along Y.
                // A 22 x 50 slot on a 20 bolt gives X 30 and Y 2 in the first case, and X 2 and Y
                // 30 in the second.
                if (boltedPart.bSlotWithColumns || isGusset)
                {
                    bolts.SlottedHoleX = boltedPart.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleY = boltedPart.dHoleWidth - dBoltDiameter;
                }
                else
                {
                    bolts.SlottedHoleY = boltedPart.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleX = boltedPart.dHoleWidth - dBoltDiameter;
                }
                return true; // Entire hole could be bigger
            }
        }

        public void SetRoundBoltArrayHoles(BoltGroup bolts, BoltedPart boltedPart1, BoltedPart boltedPart2)
        {
            // Both holes are round. The smaller extra size becomes the shared tolerance, and the
            // difference goes to SlottedHoleX for the part with the larger hole, which gets
            // bHole1. With a 20 bolt and widths 22 and 24, Tolerance is 2, SlottedHoleX is 2, and
            // the second part is flagged.
            bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;

            double tol1, tol2;
            if (boltedPart1.bUseMinSize)
                tol1 = 0.0;
            else
                tol1 = boltedPart1.dHoleWidth - dBoltDiameter;
            if (boltedPart2.bUseMinSize)
                tol2 = 0.0;
            else
                tol2 = boltedPart2.dHoleWidth - dBoltDiameter;
            // The tolerances are compared exactly, so any difference, however small, takes one of
            // the unequal branches.
            if (tol1 == tol2)
            {
                bolts.Tolerance = tol1;
                boltedPart1.bHole1 = false;
                boltedPart2.bHole1 = false;
                bolts.SlottedHoleX = 0.0;
                bolts.SlottedHoleY = 0.0;

            } else if (tol1 < tol2)
            {
                bolts.Tolerance = tol1;
                boltedPart1.bHole1 = false;
                boltedPart2.bHole1 = true;
                bolts.SlottedHoleX = tol2 - tol1;
                bolts.SlottedHoleY = 0.0;
            }
            else
            {
                bolts.Tolerance = tol2;
                boltedPart1.bHole1 = true;
                boltedPart2.bHole1 = false;
                bolts.SlottedHoleX = tol1 - tol2;
                bolts.SlottedHoleY = 0.0;
            }
        }

        public bool SetSlotBoltArrayHoles(BoltGroup bolts, BoltedPart boltedPart1, BoltedPart boltedPart2)
        {
            // Handles pairs where at least one part has slots. It returns false only when both
            // parts are slotted with different slots, and then the second part gets no special
            // hole.
            bolts.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
            // When the first part is round or at minimum size, the second part carries the slot.
            // Its extents are reduced by its own tolerance, since the group tolerance is added on
            // top. Example with a 20 bolt, a 22 x 50 slot, tolerance 2 and no column slots: Y = 50
            // - 20 - 2 = 28 and X = 0.
            if (boltedPart1.RoundHoles() || boltedPart1.bUseMinSize)
            {
                boltedPart1.bHole1 = false;
                boltedPart2.bHole1 = true;
                bolts.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;
                double tol = Math.Max(boltedPart2.dHoleTolerance, boltedPart1.dHoleTolerance);
                if (boltedPart1.bUseMinSize)
                    bolts.Tolerance = 0.0;
                else
                    bolts.Tolerance = tol;
                if (boltedPart2.bSlotWithColumns || isGusset)
                {
                    bolts.SlottedHoleX = (boltedPart2.dHoleLength - dBoltDiameter)-boltedPart2.dHoleTolerance;
                    bolts.SlottedHoleY = (boltedPart2.dHoleWidth - dBoltDiameter)- boltedPart2.dHoleTolerance;
                }
                else
                {
                    bolts.SlottedHoleY = (boltedPart2.dHoleLength - dBoltDiameter)-boltedPart2.dHoleTolerance;
                    bolts.SlottedHoleX = (boltedPart2.dHoleWidth - dBoltDiameter)-boltedPart2.dHoleTolerance;
                }
            }
            else if (boltedPart2.RoundHoles() || boltedPart2.bUseMinSize)   
            {
                // This is the mirror case, where the first part carries the slot.
                boltedPart1.bHole1 = true;
                boltedPart2.bHole1 = false;
                bolts.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;
                double tol = Math.Max(boltedPart2.dHoleTolerance, boltedPart1.dHoleTolerance);
                if (boltedPart2.bUseMinSize)
                    bolts.Tolerance = 0.00;
                else
                    bolts.Tolerance = tol;
                if (boltedPart1.bSlotWithColumns || isGusset)
                {
                    bolts.SlottedHoleX = (boltedPart1.dHoleLength - dBoltDiameter)-boltedPart1.dHoleTolerance;
                    bolts.SlottedHoleY = (boltedPart1.dHoleWidth - dBoltDiameter)-boltedPart1.dHoleTolerance;
                }
                else
                {
                    bolts.SlottedHoleY = (boltedPart1.dHoleLength - dBoltDiameter)-boltedPart1.dHoleTolerance;
                    bolts.SlottedHoleX = (boltedPart1.dHoleWidth - dBoltDiameter)-boltedPart1.dHoleTolerance;
                }
            }
            else if (boltedPart1.SameSlots(boltedPart2))
            {
                // With matching slots, both parts are flagged. ROTATE_SLOTS_EVEN is used when
                // their column flags differ, and PARALLEL when they agree.
                boltedPart1.bHole1 = true;
                boltedPart2.bHole1 = true;
                if (boltedPart1.bSlotWithColumns == boltedPart2.bSlotWithColumns)
                {
                    bolts.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;
                }
                else
                {
                    bolts.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_EVEN;
                }
                if (boltedPart1.bSlotWithColumns || isGusset)
                {
                    bolts.SlottedHoleX = boltedPart1.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleY = boltedPart1.dHoleWidth - dBoltDiameter;
                }
                else
                {
                    bolts.SlottedHoleY = boltedPart1.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleX = boltedPart1.dHoleWidth - dBoltDiameter;
                }
            }
            else
            {

                // With different slots on both parts, only the first part's slot is applied, and
                // the false return makes DoBoltArrayHoles throw.
                boltedPart1.bHole1 = true;
                boltedPart2.bHole1 = false;
                bolts.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;
                if (boltedPart1.bSlotWithColumns || isGusset)
                {
                    bolts.SlottedHoleX = boltedPart1.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleY = boltedPart1.dHoleWidth - dBoltDiameter;
                }
                else
                {
                    bolts.SlottedHoleY = boltedPart1.dHoleLength - dBoltDiameter;
                    bolts.SlottedHoleX = boltedPart1.dHoleWidth - dBoltDiameter;
                }
                return false;
            }
            return true;
        }

        // Returns true is impossivle to bolt together
        public bool BoltHolesIncompatible(BoltedPart boltedPart1, BoltedPart boltedPart2)
        {
            // A round side on either part makes the pair compatible. Two slotted parts are
            // compatible only when SameSlots holds.
            if (boltedPart1.RoundHoles())
            {
                return false;
            }
            else if (boltedPart2.RoundHoles())
            {
                return false;
            }
            else if (boltedPart1.SameSlots(boltedPart2))
            {
                return false;
            }
            return true;
        }

        public void AddNewHoleArray(BoltedPart boltedPart)
        {
            // Queues a workshop hole-only array in one part, sized the way SetBoltArrayHoleType
            // would size it but without the minimum-size and gusset cases.
            BoltArray hole_array = new BoltArray();
            hole_array.PartToBeBolted = boltedPart.cPart;
            hole_array.PartToBoltTo = boltedPart.cPart;
            hole_array.BoltSize = dBoltDiameter;
            hole_array.BoltStandard = sBoltsType;
            hole_array.Bolt = false;
            hole_array.BoltType = BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
            hole_array.Nut1 = false;
            hole_array.Nut2 = false;
            hole_array.Washer1 = false;
            hole_array.Washer2 = false;
            hole_array.Washer3 = false;
            hole_array.Hole1 = true;
            hole_array.Hole2 = false;
            hole_array.Hole3 = false;
            hole_array.Hole4 = false;
            hole_array.Hole5 = false;
            // Standard holes carry their size in Tolerance and switch Hole1 back off.
            if (boltedPart.eHoleType == HoleType.STD || boltedPart.eHoleType == default(HoleType))
            {
                hole_array.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                hole_array.Tolerance = boltedPart.dHoleWidth - dBoltDiameter;
                hole_array.Hole1 = false;
                hole_array.SlottedHoleX = 0.0;
                hole_array.SlottedHoleY = 0.0;
            }
            else if (boltedPart.eHoleType == HoleType.OVS)
            {
                hole_array.Tolerance = 0.0;
                hole_array.Hole1 = true;
                hole_array.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_OVERSIZED;
                hole_array.SlottedHoleX = boltedPart.dHoleWidth - dBoltDiameter;
                hole_array.SlottedHoleY = 0.0;
            }
            else
            {
                hole_array.Tolerance = 0.0;
                hole_array.Hole1 = true;
                hole_array.HoleType = BoltGroup.BoltHoleTypeEnum.HOLE_TYPE_SLOTTED;
                // Column slots put the slot length along X.
                if (boltedPart.bSlotWithColumns)
                {
                    hole_array.SlottedHoleX = boltedPart.dHoleLength - dBoltDiameter;
                    hole_array.SlottedHoleY = boltedPart.dHoleWidth - dBoltDiameter;

                }
                else
                {
                    hole_array.SlottedHoleY = boltedPart.dHoleLength - dBoltDiameter;
                    hole_array.SlottedHoleX = boltedPart.dHoleWidth - dBoltDiameter;

                }
            }

            // The array is not inserted here; it waits in lHoles until SetBoltArrayHoles copies
            // placement into it.
            lHoles.Add(hole_array);

        }

    }
}
