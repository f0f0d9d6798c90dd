/*
 * Reads one bolt arrangement from JSON and places it as Tekla bolt groups on a beam or plate of a
 * connection. The constructor resolves the owning connection, reads the grid size, spacings,
 * offsets and rotation, picks the bolted member from the beam type, and collects the parts to bolt
 * for the main bolts and for any per-position erection bolts. BoltBeam then builds a local
 * coordinate system and start point for the beam type and switches the model work plane to it. It
 * uses GetBoltArrayCenter and GetBoltArray to insert the array, and hands it to QBolts for holes.
 * When erection bolts exist, the array is replaced by a position-list copy without those
 * positions, and each removed position gets its own one-bolt array; the work plane is restored in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Tekla.Structures.Model.UI;
using Tekla.Structures.ModelInternal;
using Tekla.Structures.Plugins;
using Velnoto.json;
using System.Reflection;



namespace Velnoto
{
    /// <summary>
    /// Holds one arrangement: the constructor fills the fields and BoltBeam reads them, but
    /// BoltBeam also moves cReferencePoint and may negate or zero the offset fields, so a second
    /// BoltBeam call on the same instance would start from those changed values.
    /// </summary>
    public class BeamBolts
    {
        /// <summary>
        /// One grid position (row, column) whose bolt is described by its own QBolts. BoltBeam
        /// takes that position out of the main array and inserts a separate one-bolt array there,
        /// bolting the parts gathered in lTeklaPartsErection.
        /// </summary>
        public class erectionBolt
        {
            public int row { get; set; }
            public int column { get; set; }
            public QBolts qBolts { get; set; }
            /// <summary>
            /// A single array despite the name; it starts as a new, uninserted BoltArray and
            /// BoltBeam replaces it with the one-bolt array only when a bolt position keyed with
            /// this row and column is found.
            /// </summary>
            public BoltArray boltArrayList = new BoltArray();
            /// <summary>
            /// Filled by the constructor of the outer class with a separate BoltedPart per part, so
            /// each erection bolt carries its own hole sizes.
            /// </summary>
            public List<BoltedPart> lTeklaPartsErection = new List<BoltedPart>();


            /// <summary>
            /// Builds an entry from one element of the "specialHoles" list: row, column and the
            /// nested "bolts_id" bolt definition.
            /// </summary>
            public erectionBolt(JsonNamedValue json)
            {
                this.row = json.GetInt("row_id");
                this.column = json.GetInt("column_id");
                JsonNamedValue jsonBrObj = json.GetNamedValue("bolts_id");
                this.qBolts = new QBolts(jsonBrObj);

            }
            /// <summary>
            /// Builds the single erection-aid entry, where row and column come from sibling fields
            /// of the arrangement and only the bolt definition is passed in.
            /// </summary>
            public erectionBolt(int Row, int Column, JsonNamedValue json)
            {
                this.row = Row;
                this.column = Column;
                this.qBolts = new QBolts(json);

            }
        }
        /// <summary>
        /// JSON name of the arrangement; used in log messages and to pick out the bolted-part
        /// entries that belong to this arrangement (their sName must equal it).
        /// </summary>
        public string sId = String.Empty;
        public int iConnectionId;
        public Connection cPrimaryConnection;
        /// <summary>
        /// Connection id to connection; used to find the primary connection and the connection that
        /// owns each part to be bolted.
        /// </summary>
        private Dictionary<int, Connection> dConnectionMap;
        public Model cModel;
        public string sboltComment = String.Empty;
        /// <summary>
        /// Filled from "specialHoles", or, only if that key is absent, from the single
        /// "erection_aid_bolts_id" entry.
        /// </summary>
        public List<erectionBolt> cErectionBolts = new List<erectionBolt>();



        //Bolt Array Data
        public int iBoltRows;
        public int iBoltColumns;
        /// <summary>
        /// GetBoltArray uses dHorizontalBoltSpacing between columns (bolt distance Y) and
        /// dVerticalBoltSpacing between rows (bolt distance X), and the row span also sets the
        /// array's direction points.
        /// </summary>
        public double dHorizontalBoltSpacing;
        public double dVerticalBoltSpacing;
        /// <summary>
        /// Chooses the bolted member in the constructor and the geometry branch in BoltBeam and
        /// GetBoltArrayCenter. Values tested are MAIN, MAIN_TOP_FLANGE, MAIN_BOTTOM_FLANGE,
        /// SECONDARY, SEC_TOP_FLANGE, SEC_BOTTOM_FLANGE, GUSSET, GUSSET_PLATE and KNIFE_PLATE; any
        /// other value bolts the connection's filler beam.
        /// </summary>
        public string sBeamType = String.Empty;
        public QBolts cBolts;


        //Order Optional data
        public double dHorizontalOffset;
        public double dVerticalOffset;
        public double dout_of_plane_offset;
        /// <summary>
        /// Rotation in degrees; BoltBeam turns the row direction by this angle within the plane of
        /// the two transformed vectors.
        /// </summary>
        public double dAngle;

        /// <summary>
        /// Parts bolted by the main array. BoltBeam reads element [0] to decide
        /// useParallelToHeight, so the list needs at least one entry by then.
        /// </summary>
        public List<BoltedPart> lTeklaParts = new List<BoltedPart>();
        public QBeam cBeam;

        /// <summary>
        /// Static, so it is shared by every instance; each BoltBeam call overwrites it from its own
        /// first bolted part before reading it.
        /// </summary>
        internal static bool? useParallelToHeight = null;
        /// <summary>
        /// Starts as the primary connection's reference point in the work plane current at
        /// construction; BoltBeam shifts it to a flange face or replaces it before converting it
        /// into the bolt coordinate system.
        /// </summary>
        Point cReferencePoint;

        /// <summary>
        /// Reads the arrangement (jBAObj) and the list of bolted parts (jBPartsObj). plateWasherMap
        /// supplies plate washers by part id and connectionMap supplies connections by id; a
        /// missing connection or washer is logged and raised as VelnotoException.
        /// </summary>
        public BeamBolts(ModelT modelt, int componentid, JsonNamedValue jBAObj, JsonNamedValue jBPartsObj, Dictionary<int,BoltedPart> plateWasherMap, Dictionary<int,Connection> connectionMap)
        {
            dConnectionMap = connectionMap;
            cModel = modelt.cModel;

            sId = jBAObj.sName;
            iConnectionId = jBAObj.GetInt("connection_id");

            // The arrangement's own connection must exist before anything else is read; otherwise
            // the error is logged with the component id and construction stops.
            if (!dConnectionMap.ContainsKey(iConnectionId))
            {
                Log.Instance.WriteError(componentid, iConnectionId, string.Empty, string.Empty, Log.PartType.BoltArrangement, 0, string.Format(CultureInfo.InvariantCulture, "Couldn't find connection: {0} in component for BoltArray.",iConnectionId));
                throw new VelnotoException();
            }
            
            cPrimaryConnection = dConnectionMap[iConnectionId];
            // The connection is updated before its reference point and beams are read below.
            cPrimaryConnection.Update();
            
            cReferencePoint = cPrimaryConnection.GetRefPoint();

            JsonNamedValue jBrObj = jBAObj.GetNamedValue("bolt_arrangement_id");
            
            iBoltColumns = jBrObj.GetInt("bolt_columns");
            iBoltRows = jBrObj.GetInt("bolt_rows");
            sboltComment = jBrObj.GetString("bolt_comment");

            JsonNamedValue jsonBoltsObj = jBrObj.GetNamedValue("bolt_id");

            cBolts = new QBolts(jsonBoltsObj);

            bool farBoltFound = false;
            // Only the far bolt's right washer thickness is used: it becomes the left washer
            // thickness of the main bolts, which GetBoltArray turns into Washer1 when positive and
            // the washer type is F436.
            JsonNamedValue jFarBoltsObj = jBAObj.GetNamedValue("far_bolt_id", out farBoltFound);
            if (farBoltFound == true)
            {
                QBolts cFarBolt = new QBolts(jFarBoltsObj);
                cBolts.dLeftWasherThickness = cFarBolt.dRightWasherThickness;
            }



            dHorizontalBoltSpacing = jBrObj.GetDouble("horizontal_bolt_spacing");
            dVerticalBoltSpacing = jBrObj.GetDouble("vertical_bolt_spacing");

            sBeamType = jBAObj.GetString("beam_type");

            // All three MAIN types bolt the connection's main beam. Gusset and knife plates are
            // wrapped in a new QBeam so the later code can treat them like beams. Every remaining
            // type falls to the filler beam.
            if(sBeamType == "MAIN" || sBeamType == "MAIN_TOP_FLANGE" || sBeamType == "MAIN_BOTTOM_FLANGE")
            {
                cBeam = this.cPrimaryConnection.mainBeam;
            }
            else if(sBeamType == "GUSSET" || sBeamType == "GUSSET_PLATE")
            {
                this.cBeam = new QBeam(modelt.cModel, this.cPrimaryConnection.gussetPlate.cPlate);
            }
            else if(sBeamType == "KNIFE_PLATE")
            {
                this.cBeam = new QBeam(modelt.cModel, this.cPrimaryConnection.knifePlate.cContourPlate);
            }
            else
            {
                cBeam = this.cPrimaryConnection.fillerBeam;
            }

            // The offsets and rotation come from the arrangement object, while the out-of-plane
            // offset comes from the nested bolt arrangement.
            dHorizontalOffset = jBAObj.GetDouble("horizontal_offset");
            dVerticalOffset = jBAObj.GetDouble("vertical_offset");
            dAngle = jBAObj.GetDouble("rotation");
            dout_of_plane_offset = jBrObj.GetDouble("out_of_plane_offset");

            // An explicit "specialHoles" list takes priority; the erection-aid fields below are
            // only read when that key is absent.
            bool SpecialBoltsFound = false;
            JsonNamedValue jSpecialBoltsObj = jBrObj.GetNamedValue("specialHoles", out SpecialBoltsFound);

            if (SpecialBoltsFound == true)
            {
                foreach (JsonNamedValue item in jSpecialBoltsObj.GetObjectList())
                {
                    cErectionBolts.Add(new erectionBolt(item));
                }
            }


            // SpecialBoltsFound is reused: after this block it is true when either source was
            // present, and the part loop below uses it to decide whether to gather parts for the
            // erection bolts.
            if (!SpecialBoltsFound)
            {
                JsonNamedValue jAdditionalHolesObj = jBrObj.GetNamedValue("erection_aid_bolts_id", out SpecialBoltsFound);
                if (SpecialBoltsFound)
                {
                    cErectionBolts.Add(new erectionBolt(jBrObj.GetInt("erection_aid_row_id"), jBrObj.GetInt("erection_aid_column_id"), jAdditionalHolesObj));
                }
            }




            // Each part entry is used only if its name matches this arrangement and it is an angle
            // or end plate or belongs to this arrangement's connection. The part's connection must
            // exist in the map.
            List<JsonNamedValue> jPartList = jBPartsObj.GetObjectList();
            // Holds the last positive dMainSpace seen for a SECONDARY arrangement's left or right
            // angle; it is assigned, not summed, so two angles still add it once. Example:
            // dMainSpace 12 and horizontal offset 50 give 62 after the loop.
            double offset = 0;
            foreach (JsonNamedValue bltdPart in jPartList)

            {
                int partConnectionId = bltdPart.GetInt("connection_id");
                string Type = bltdPart.GetString("part_type");

                if (bltdPart.sName == this.sId)
                {
                    if (Type.Contains("Angle") || Type.Contains("EndPlate") || partConnectionId == this.iConnectionId)
                    {
                        //Validate if we have these connections
                        if (!dConnectionMap.ContainsKey(partConnectionId))
                        {
                            string logStrr = string.Format(CultureInfo.InvariantCulture, "Could not find the connection: {1} containing part to be bolted for BoltArray: {0}.", sId, partConnectionId);

                            cPrimaryConnection.LogError(logStrr, Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);
                            throw new VelnotoException();
                        }

                        // Plate washers are not built by a connection: the existing washer is
                        // wrapped in a new BoltedPart, holes are set from the main bolts, and its
                        // hole size is then overridden with the bolts' washer hole width and
                        // length.
                        if (Type == "PlateWasher")
                        {
                            int partId = bltdPart.GetInt("part_id");
                            if (!plateWasherMap.ContainsKey(partId))
                            {
                                string log = string.Format(CultureInfo.InvariantCulture, "Could not find the plate washer: {1} to be bolted for BoltArray: {0}.", sId, partId);
                                cPrimaryConnection.LogError(log, Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);
                                throw new VelnotoException();
                            }

                            BoltedPart aPltWasherBoltPart = new BoltedPart(plateWasherMap[partId]);
                            aPltWasherBoltPart.ePartType = Log.PartType.PlateWasher;
                            this.cBolts.SetBoltedPartHoles(ref aPltWasherBoltPart,aPltWasherBoltPart.eHoleType, false);

                            aPltWasherBoltPart.dHoleWidth = this.cBolts.dWasheHoleWidth;
                            aPltWasherBoltPart.dHoleLength = this.cBolts.dwasherHoleLength;

                            this.lTeklaParts.Add(aPltWasherBoltPart);

                            // Each erection bolt gets its own wrapper around the same washer so
                            // that it carries that bolt's washer hole size, not the main one.
                            if(SpecialBoltsFound)
                            {
                                foreach (erectionBolt item in this.cErectionBolts)
                                {
                                    BoltedPart aPltWasherBoltPartCustom = new BoltedPart(plateWasherMap[partId]);
                                    aPltWasherBoltPartCustom.ePartType = Log.PartType.PlateWasher;

                                    item.qBolts.SetBoltedPartHoles(ref aPltWasherBoltPartCustom, aPltWasherBoltPartCustom.eHoleType, false);

                                    aPltWasherBoltPartCustom.dHoleWidth = item.qBolts.dWasheHoleWidth;
                                    aPltWasherBoltPartCustom.dHoleLength = item.qBolts.dwasherHoleLength;

                                    item.lTeklaPartsErection.Add(aPltWasherBoltPartCustom);

                                }
                            }
                        }
                        else
                        {
                            // Any other part type is produced by the connection that owns it,
                            // which appends to lTeklaParts using the main bolt definition;
                            // main_bolted_part defaults to false when the key is missing.
                            var main_bolted_part = bltdPart.GetBool("main_bolted_part", false, -1);
                            dConnectionMap[partConnectionId].GetBoltedParts(ref lTeklaParts, this, this.cBolts, Type,sBeamType,main_bolted_part);

                            // Only for SECONDARY arrangements bolting angles is the connection's
                            // positive dMainSpace kept, to be added to the horizontal offset after
                            // the loop.
                            if(this.sBeamType == "SECONDARY")
                            {
                                if(Type == "LeftAngle" || Type == "RightAngle")
                                {
                                    if(this.cPrimaryConnection.dMainSpace > 0)
                                    {
                                        offset = this.cPrimaryConnection.dMainSpace;
                                    }
                                }
                            }

                            if(SpecialBoltsFound)
                            {
                                foreach (erectionBolt item in this.cErectionBolts)
                                {
                                    // The same connection call is repeated per erection bolt so
                                    // each list gets parts with that bolt's own hole data.
                                    dConnectionMap[partConnectionId].GetBoltedParts(ref item.lTeklaPartsErection, this,item.qBolts, Type, sBeamType, main_bolted_part);
                                }
                            }

                        }
                    }
                }

            }

            // Applied once after all parts, so GetBoltArrayCenter later sees the offset including
            // the main space.
            this.dHorizontalOffset = this.dHorizontalOffset + offset;
        }

        /// <summary>
        /// Builds and inserts a BoltArray for the rows and columns, with rows running along
        /// rightvector from centerpoint. pos "center" centres the rows on centerpoint and "first"
        /// starts at it; only these two values set the positions. The array is returned whether or
        /// not Insert succeeded.
        /// </summary>
        public BoltArray GetBoltArray(Point centerpoint, Vector rightvector, string pos)
        {

            BoltArray bolta = new BoltArray();
            bolta.Position.Depth = Position.DepthEnum.MIDDLE;
            bolta.Position.Plane = Position.PlaneEnum.MIDDLE;

            // The MAIN branch and the final else both give BACK; only the secondary flange types
            // use FRONT.
            if(this.sBeamType == "MAIN")
            {
                bolta.Position.Rotation = Position.RotationEnum.BACK;
            }
            else if( this.sBeamType == "SEC_TOP_FLANGE" || this.sBeamType == "SEC_BOTTOM_FLANGE")
            {
                bolta.Position.Rotation = Position.RotationEnum.FRONT;
            }
            else
            {
                bolta.Position.Rotation = Position.RotationEnum.BACK;
            }
            

           



            bolta.Position.RotationOffset = 00;
            bolta.Hole3 = false;
            bolta.Hole4 = false;
            bolta.Hole5 = false;
            bolta.Bolt = true;
            // Size, standard and site or shop type all come from the main bolt definition; length
            // is left at zero.
            bolta.BoltSize = this.cBolts.dBoltDiameter;
            bolta.BoltStandard = this.cBolts.sBoltsType;
            bolta.BoltType = cBolts.bFieldBolt ? BoltGroup.BoltTypeEnum.BOLT_TYPE_SITE : BoltGroup.BoltTypeEnum.BOLT_TYPE_WORKSHOP;
            bolta.Length = 0;
            bolta.ExtraLength = 0;
            bolta.ThreadInMaterial = BoltGroup.BoltThreadInMaterialEnum.THREAD_IN_MATERIAL_NO;

            // Washers are only placed for the F436 washer type, and then each of the three only
            // when its thickness is positive; every other type gets no washers.
            if (this.cBolts.sWasherType == "F436")
            {

                if (this.cBolts.dLeftWasherThickness > 0)
                {
                    bolta.Washer1 = true;
                }
                else
                {
                    bolta.Washer1 = false;
                }

                if (this.cBolts.dMiddleWasherThickness > 0)
                {
                    bolta.Washer2 = true;
                }
                else
                {
                    bolta.Washer2 = false;
                }

                if (this.cBolts.dRightWasherThickness > 0)
                {
                    bolta.Washer3 = true;
                }
                else
                {
                    bolta.Washer3 = false;
                }



            }
            else
            {
                bolta.Washer1 = false;
                bolta.Washer2 = false;
                bolta.Washer3 = false;
            }

            // Only the first nut is placed, and slots are rotated parallel.
            bolta.Nut1 = true;
            bolta.Nut2 = false;
            bolta.RotateSlots = BoltGroup.BoltRotateSlotsEnum.ROTATE_SLOTS_PARALLEL;

            // Centring shifts back by half the row span. Example: 4 rows at 75 spacing give a span
            // of 225, so the first point is 112.5 before the centre and the second point 235 past
            // the first, 10 beyond the last row, which fixes the array direction.
            if (pos == "center")
            {
                Point temp = centerpoint + (-0.5 * this.dVerticalBoltSpacing * (this.iBoltRows - 1) * rightvector);

                bolta.FirstPosition = temp;
                bolta.SecondPosition = temp + (((this.dVerticalBoltSpacing * (this.iBoltRows - 1)) + 10) * rightvector);
            }
            else if(pos == "first")
            {
                Point temp = centerpoint;

                bolta.FirstPosition = temp;
                bolta.SecondPosition = temp + (((this.dVerticalBoltSpacing * (this.iBoltRows - 1)) + 10) * rightvector);
            }




            // One row still needs a single zero distance; n rows need n-1 spacings. Example: 3
            // rows at 80 add two distances of 80.
            if (this.iBoltRows <= 1)
                bolta.AddBoltDistX(0);
            else
            {
                for (int i = 1; i < this.iBoltRows; ++i)
                {
                    bolta.AddBoltDistX(this.dVerticalBoltSpacing);
                }
            }


            // Columns follow the same rule using the horizontal spacing along the array's Y.
            if (this.iBoltColumns <= 1)
                bolta.AddBoltDistY(0);
            else
            {
                for (int i = 1; i < this.iBoltColumns; ++i)
                {
                    bolta.AddBoltDistY(this.dHorizontalBoltSpacing);
                }
            }


            // The bolt comment user property can only be written once the array exists in the
            // model.
            if (bolta.Insert())
            {
                bolta.SetUserProperty("BOLT_COMMENT", this.sboltComment);
            }
            return bolta;
        }




        /// <summary>
        /// Function to get the center of the holes lay out
        /// </summary>
        public Point GetBoltArrayCenter(Point localWorkPoint, double weboffset, double HorizontalOffset, double VerticalOffset, double dout_of_plane_offset)
        {


            // SECONDARY centres along the beam's X, with the sign flipped when the beam is not in
            // its true direction, and the out-of-plane offset is ignored. Example: direction
            // false, offset 50, web offset 5 give X minus 55; Y drops by the vertical offset.
            if(this.sBeamType == "SECONDARY")
            {

                double factor = cBeam.TrueDirection ? 1 : -1;


                Point secCenterpoint = new Point(localWorkPoint.X + ((HorizontalOffset + weboffset) * factor),
                    localWorkPoint.Y - VerticalOffset,
                    localWorkPoint.Z);

                // A positive main offset tolerance moves the centre further along the connection's
                // intersection plane normal.
                if(this.cPrimaryConnection.dMainOffsetTolerance > 0)
                {
                    secCenterpoint = secCenterpoint + ((this.cPrimaryConnection.dMainOffsetTolerance) * this.cPrimaryConnection.GetIntersectionPlane().Normal);
                }

                return secCenterpoint;
            }
            else if(this.sBeamType == "SEC_TOP_FLANGE" || this.sBeamType == "SEC_BOTTOM_FLANGE")
            {
                // Column splices swap the roles, putting the vertical offset on X and the
                // horizontal offset on Y; other flange connections use X for horizontal and Y for
                // vertical.
                if(this.cPrimaryConnection.eConnectionType == ConnType.ColumnSplice)
                {

                    return new Point(localWorkPoint.X + (VerticalOffset),
                   localWorkPoint.Y + (HorizontalOffset),
                   localWorkPoint.Z + dout_of_plane_offset);
                }

                    return new Point(localWorkPoint.X + (HorizontalOffset),
                    localWorkPoint.Y + (VerticalOffset),
                    localWorkPoint.Z + dout_of_plane_offset);

            }
            else if(this.cPrimaryConnection.eConnectionType == ConnType.ColumnSplice && (this.sBeamType == "MAIN_TOP_FLANGE" || this.sBeamType == "MAIN_BOTTOM_FLANGE"))
            {
                // Main flanges of a column splice use the same swap but keep Z unchanged.
                return new Point(localWorkPoint.X + (VerticalOffset),
                   localWorkPoint.Y + (HorizontalOffset),
                   localWorkPoint.Z);
            }
            else if (this.cPrimaryConnection.eConnectionType == ConnType.Beam)
            {
                // The rest of the chain picks one sign convention per connection type. Beam
                // connections move down in Y by the vertical offset.
                return new Point(localWorkPoint.X + (HorizontalOffset),
                   localWorkPoint.Y - (VerticalOffset),
                   localWorkPoint.Z + dout_of_plane_offset);
                   
            }
            else if (this.cPrimaryConnection.eConnectionType == ConnType.Simple)
            {
                // Simple connections move back in X by the vertical offset and along Y by the
                // horizontal offset.
                return new Point(localWorkPoint.X - (VerticalOffset),
                 localWorkPoint.Y + (HorizontalOffset),
                 localWorkPoint.Z + dout_of_plane_offset);
            }
           
            else if (this.cPrimaryConnection.eConnectionType == ConnType.ColumnFlange)
            {
                Point point1;

                

                // For column flange connections the sign of the horizontal offset on Y depends on
                // whether the filler beam is above the main beam: minus when above, plus
                // otherwise.
                if (this.cPrimaryConnection.mainBeam.FillerBeamAbove(this.cPrimaryConnection.fillerBeam))
                {


                    point1 = new Point((localWorkPoint.X - (VerticalOffset)),
                                       (localWorkPoint.Y - (HorizontalOffset)),
                                       (localWorkPoint.Z + dout_of_plane_offset));
                }
                else
                {
                    point1 = new Point((localWorkPoint.X - (VerticalOffset)),
                                                          (localWorkPoint.Y + (HorizontalOffset)),
                                                          (localWorkPoint.Z + dout_of_plane_offset));
                }

                return point1;
            }
            else if(this.cPrimaryConnection.eConnectionType == ConnType.VBDiagonalBracingToGussetPlate)
            {
                // Diagonal bracing to a gusset plate adds both offsets directly to X and Y.
                return new Point(localWorkPoint.X + (HorizontalOffset),
                    localWorkPoint.Y + (VerticalOffset),
                    localWorkPoint.Z + dout_of_plane_offset);
            }

            // Every other combination subtracts both offsets, vertical from X and horizontal from
            // Y.
            return new Point(localWorkPoint.X - (VerticalOffset),
           localWorkPoint.Y - (HorizontalOffset),
           localWorkPoint.Z + dout_of_plane_offset);

        }




        /// <summary>
        /// Inserts the main bolt array and any erection bolt arrays for this arrangement.
        /// assemblyLists is keyed by the bolted beam's id; its bool records whether the arrangement
        /// is SECONDARY and its list collects the ids of parts bolted to, only for shop bolts
        /// joining more than two parts with holes.
        /// </summary>
        public void BoltBeam(Dictionary<int, Tuple<bool,List<int>>> assemblyLists)
        {



            // The current work plane is saved here and restored in the finally block, since the
            // method switches planes several times.
            TransformationPlane origCoordSys = this.cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            try
            {
                // Degrees to radians for the row rotation. Example: dAngle 90 gives cos 0 and sin
                // 1, so rows then run along the negated defaultboltvector.
                double cos_webrotationangle = Math.Cos( ((dAngle) * Math.PI)/180 );
                double sin_webrotationangle = Math.Sin( ((dAngle) * Math.PI)/180 );


                Point column_web_point = null;


                Vector normalboltvector = null;
                Vector rightvector = null;
                Vector outvector = null;
                Vector defaultboltvector;


                // A phase is only looked up for shop bolts; it is taken from the bolted beam and,
                // if that lookup fails, stays null so no phases or numbering are set on the parts
                // below.
                Phase phase = null;

                if (this.cBolts.bFieldBolt == false)
                {
                    phase = new Phase();
                    if (!this.cBeam.Part.GetPhase(out phase))
                        phase = null;
                }

                // Each beam type sets a face point, the normal of the bolted face
                // (normalboltvector), and out and right vectors. These vectors are later
                // transformed into the bolt coordinate system.
                if (this.sBeamType == "MAIN")
                {

                    // MAIN gets its vectors from the connection's intersection geometry; failure
                    // is logged and thrown, and the catch below logs it a second time.
                    if (!cPrimaryConnection.GetIntersectVectors(ref column_web_point, ref normalboltvector, ref outvector, ref rightvector))
                    {

                        cPrimaryConnection.LogError("Oops, couldn't get geometry for bolts.", Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);

                        throw new VelnotoException();
                    }


                    if (this.cPrimaryConnection.eConnectionType == ConnType.Simple || this.cPrimaryConnection.eConnectionType == ConnType.Beam)

                        column_web_point = this.cBeam.CoordSystem.Origin;


                }
                else if (this.sBeamType == "MAIN_TOP_FLANGE")
                {
                    //this is primary connetion main beam
                    column_web_point = this.cPrimaryConnection.mainBeam.EndTopPoint;
                    normalboltvector = this.cPrimaryConnection.mainBeam.UpVector;
                    rightvector = this.cPrimaryConnection.mainBeam.RightVector;
                    outvector = this.cPrimaryConnection.mainBeam.OutVector;

                }
                else if (this.sBeamType == "MAIN_BOTTOM_FLANGE")
                {
                    column_web_point = this.cPrimaryConnection.mainBeam.EndTopPoint;
                    // Bottom flanges use the reversed up vector as the face normal.
                    normalboltvector = this.cPrimaryConnection.mainBeam.UpVector * -1;
                    rightvector = this.cPrimaryConnection.mainBeam.RightVector;
                    outvector = this.cPrimaryConnection.mainBeam.OutVector;
                }
                else if (this.sBeamType == "SECONDARY")
                {
                    column_web_point = this.cBeam.CoordSystem.Origin;
                    normalboltvector = this.cBeam.RightVector;
                    rightvector = this.cBeam.CoordSystem.AxisX.GetNormal();
                    outvector = this.cBeam.UpVector;
                }
                else if (this.sBeamType == "SEC_TOP_FLANGE")
                {
                    // Claw-angle connections, detected by the connection type text, take all
                    // vectors from the filler beam instead of the bolted beam.
                    if (this.cPrimaryConnection.jConnObj.GetString("connection_type").ToLower().Contains("claw angles"))
                    {

                        column_web_point = this.cPrimaryConnection.GetCenterIntersectPoint();
                        rightvector = this.cPrimaryConnection.fillerBeam.RightVector;
                        outvector = this.cPrimaryConnection.fillerBeam.OutVector;
                        normalboltvector = this.cPrimaryConnection.fillerBeam.UpVector;

                    }
                    else
                    {
                        column_web_point = this.cBeam.StartTopPoint;
                        normalboltvector = this.cBeam.UpVector;
                        rightvector = this.cBeam.RightVector;
                        outvector = this.cBeam.OutVector;
                    }

                }
                else if (this.sBeamType == "SEC_BOTTOM_FLANGE")
                {
                    if (this.cPrimaryConnection.jConnObj.GetString("connection_type").ToLower().Contains("claw angles"))
                    {

                        column_web_point = this.cPrimaryConnection.GetCenterIntersectPoint();
                        rightvector = this.cPrimaryConnection.fillerBeam.RightVector;
                        outvector = this.cPrimaryConnection.fillerBeam.OutVector;
                        normalboltvector = this.cPrimaryConnection.fillerBeam.UpVector;

                    }
                    else
                    {

                        column_web_point = this.cBeam.StartBottomPoint;
                        normalboltvector = this.cBeam.UpVector * -1;
                        rightvector = this.cBeam.RightVector;
                        outvector = this.cBeam.OutVector;
                    }
                }
                else if (this.sBeamType == "GUSSET")
                {
                    column_web_point = this.cBeam.CoordSystem.Origin;
                    rightvector = this.cBeam.CoordSystem.AxisX.GetNormal();
                    outvector = new Vector(this.cPrimaryConnection.mainBeam.OutVector);

                    // The main beam's out vector is flipped when it points against the plate's
                    // local Y, and the normal is the plate's X axis crossed with that Y.
                    Vector outvectorcheck = this.cBeam.CoordSystem.AxisY.GetNormal();
                    if (outvectorcheck.Dot(outvector) < 0)
                    {
                        outvector = -1 * outvector;
                    }

                    normalboltvector = rightvector.Cross(outvectorcheck);
                }
                else if (this.sBeamType == "GUSSET_PLATE")
                {
                    // Gusset and knife plates take the filler beam's up vector as right and its
                    // right vector as the face normal.
                    column_web_point = cPrimaryConnection.GetCenterIntersectPoint();
                    rightvector = cPrimaryConnection.fillerBeam.UpVector;
                    outvector = cPrimaryConnection.fillerBeam.OutVector;
                    normalboltvector = cPrimaryConnection.fillerBeam.RightVector;
                }
                else if (this.sBeamType == "KNIFE_PLATE")
                {
                    column_web_point = cPrimaryConnection.GetCenterIntersectPoint();
                    rightvector = cPrimaryConnection.fillerBeam.UpVector;
                    outvector = cPrimaryConnection.fillerBeam.OutVector;
                    normalboltvector = cPrimaryConnection.fillerBeam.RightVector;
                }


                // Frame in which the vectors and part centre points above are expressed; it equals
                // the original plane unless the parallel-to-height case below replaces it.
                TransformationPlane columnCoordSys = cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();


                // Only the first bolted part decides: an end plate marked parallel to height sets
                // the shared flag, anything else clears it.
                BoltedPart temp = this.lTeklaParts[0];
                if(temp.ePartType == Log.PartType.EndPlate && temp.isParallelToHeight)
                {
                    useParallelToHeight = true;
                }
                else
                {
                    useParallelToHeight = false;
                }

                bool? temp1 = useParallelToHeight;
                bool temp2 = true;

                // True only when the flag is set; the frame is then rebuilt from a default
                // CoordinateSystem, using its X axis and the cross product of its X and Y axes as
                // the plane's two axes.
                if (temp1.GetValueOrDefault() == temp2 && temp1.HasValue) 
                {
                    CoordinateSystem tempcsys = new CoordinateSystem();
                    columnCoordSys = new TransformationPlane(tempcsys.Origin, tempcsys.AxisX, tempcsys.AxisX.Cross(tempcsys.AxisY));
                }


                // Plate and claw-angle branches switch this to "first" because they fold the
                // offsets into the reference point and zero them.
                string boltpos = "center";
                CoordinateSystem coorsys = null;


                // For these types the beam's coordinate system is used with its Y axis turned to a
                // non-negative global Y; MAIN Simple, Beam and ColumnFlange connections replace it
                // just below.
                if (this.sBeamType == "SECONDARY" || (this.sBeamType == "MAIN" && this.cBeam.Part.Name != "COLUMN"))
                {
                    coorsys = this.cBeam.CoordSystem;
                    if (coorsys.AxisY.Y < 0.0)
                    {
                        coorsys.AxisY = -1 * coorsys.AxisY;
                    }
                }

                // The origin moves half the main beam height along its up vector toward the filler
                // side. Example: height 300 moves it +150 when the filler is above, -150
                // otherwise.
                if (this.sBeamType == "MAIN" && this.cPrimaryConnection.eConnectionType == ConnType.ColumnFlange)
                {
                    coorsys = this.cBeam.FixedCoordSystem;
                    coorsys.AxisY = this.cPrimaryConnection.mainBeam.RightVector;

                    if (this.cPrimaryConnection.mainBeam.FillerBeamAbove(this.cPrimaryConnection.fillerBeam))
                    {

                        coorsys.Origin = coorsys.Origin + ((this.cPrimaryConnection.mainBeam.BeamHeight * 0.5) * this.cPrimaryConnection.mainBeam.UpVector);
                    }
                    else
                    {

                        coorsys.Origin = coorsys.Origin + ((this.cPrimaryConnection.mainBeam.BeamHeight * -0.5) * this.cPrimaryConnection.mainBeam.UpVector);
                    }
                }
                else if (this.sBeamType == "MAIN")
                {

                    // For Simple connections with the filler to the right, Y is reversed; for Beam
                    // connections with the filler not to the right, the origin moves by the X axis
                    // vector and X is reversed.
                    if (this.cPrimaryConnection.eConnectionType == ConnType.Simple || this.cPrimaryConnection.eConnectionType == ConnType.Beam)
                    {
                        coorsys = this.cBeam.FixedCoordSystem;

                        if (this.cPrimaryConnection.mainBeam.FillerBeamToRight(this.cPrimaryConnection.fillerBeam))
                        {

                            if (this.cPrimaryConnection.eConnectionType == ConnType.Simple)
                                coorsys.AxisY = coorsys.AxisY * -1;



                        }
                        else
                        {
                            if (this.cPrimaryConnection.eConnectionType == ConnType.Beam)
                            {
                                coorsys.Origin = coorsys.Origin + coorsys.AxisX;
                                coorsys.AxisX = coorsys.AxisX * -1;
                            }
                        }
                    }
                }



                // Both the frame origin and the reference point move half the beam height onto the
                // top or bottom flange face, so later offsets are measured on that face.
                if (this.sBeamType == "MAIN_TOP_FLANGE")
                {
                    coorsys = this.cBeam.FixedCoordSystem;
                    coorsys.AxisY = this.cBeam.RightVector;
                    coorsys.Origin = coorsys.Origin + ((this.cBeam.BeamHeight * 0.5) * this.cBeam.UpVector);
                    this.cReferencePoint = cReferencePoint + ((this.cBeam.BeamHeight * 0.5) * this.cBeam.UpVector);
                }
                else if (this.sBeamType == "MAIN_BOTTOM_FLANGE")
                {
                    coorsys = this.cBeam.FixedCoordSystem;
                    coorsys.AxisY = this.cBeam.RightVector;
                    coorsys.Origin = coorsys.Origin + ((this.cBeam.BeamHeight * -0.5) * this.cBeam.UpVector);
                    this.cReferencePoint = cReferencePoint + ((this.cBeam.BeamHeight * -0.5) * this.cBeam.UpVector);
                }
                if (this.sBeamType == "SEC_TOP_FLANGE")
                {
                    // For claw angles the intersection plane follows the gusset's column
                    // connection type, defaulting to column web. The frame uses the filler's fixed
                    // origin, its out vector as X and global Z as Y.
                    if (this.cPrimaryConnection.jConnObj.GetString("connection_type").ToLower().Contains("claw angles"))
                    {
                        GeometricPlane geometricPlane;
                        ConnType claw_Angle_Type = ConnType.ColumnWeb;

                        JsonNamedValue jConnDetObj = this.cPrimaryConnection.jConnObj.GetNamedValue("gusset_id");
                        if (jConnDetObj != null)
                        {

                            var jGusset_Column_conn = jConnDetObj.GetNamedValue("column_conn");
                            if (jGusset_Column_conn != null)
                            {
                                string claw_angleType = jGusset_Column_conn.GetString("type", "", -1);
                                if (claw_angleType.Contains("Column Flange"))
                                {
                                    claw_Angle_Type = ConnType.ColumnFlange;
                                }
                                else if (claw_angleType.Contains("Column Web"))
                                {
                                    claw_Angle_Type = ConnType.ColumnWeb;
                                }
                            }
                        }



                        geometricPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, claw_Angle_Type);

                        coorsys = new CoordinateSystem(this.cPrimaryConnection.fillerBeam.FixedCoordSystem.Origin, this.cPrimaryConnection.fillerBeam.OutVector, new Vector(0, 0, 1));

                        // The horizontal offset is negated when the filler's out vector points
                        // toward negative global X, so the offset keeps its side regardless of the
                        // filler's direction.
                        if (this.cPrimaryConnection.fillerBeam.OutVector.X < 0)
                        {
                            this.dHorizontalOffset = -1 * this.dHorizontalOffset;
                        }


                        // The start point is where the filler centre line meets the plane, plus
                        // the three offsets added as a point in the current work plane, which is
                        // still the original one here.
                        this.cReferencePoint = Intersection.LineToPlane(this.cPrimaryConnection.fillerBeam.CenterLine, geometricPlane) + (new Point(this.dHorizontalOffset, this.dVerticalOffset, this.dout_of_plane_offset));

                        // Zeroed so GetBoltArrayCenter does not apply the offsets a second time.
                        this.dHorizontalOffset = 0;
                        this.dVerticalOffset = 0;
                        this.dout_of_plane_offset = 0;
                        boltpos = "first";

                    }
                    else
                    {
                        coorsys = this.cBeam.FixedCoordSystem;
                        coorsys.AxisY = this.cBeam.RightVector;
                        coorsys.Origin = coorsys.Origin + ((this.cBeam.BeamHeight * 0.5) * this.cBeam.UpVector);
                        this.cReferencePoint = cReferencePoint + ((this.cBeam.BeamHeight * 0.5) * this.cBeam.UpVector);
                    }
                }
                else if (this.sBeamType == "SEC_BOTTOM_FLANGE")
                {
                    // Same as the top-flange claw-angle case: plane type from the gusset data,
                    // offsets folded into the reference point and then zeroed.
                    if (this.cPrimaryConnection.jConnObj.GetString("connection_type").ToLower().Contains("claw angles"))
                    {
                        GeometricPlane geometricPlane;
                        ConnType claw_Angle_Type = ConnType.ColumnWeb;

                        JsonNamedValue jConnDetObj = this.cPrimaryConnection.jConnObj.GetNamedValue("gusset_id");
                        if (jConnDetObj != null)
                        {

                            var jGusset_Column_conn = jConnDetObj.GetNamedValue("column_conn");
                            if (jGusset_Column_conn != null)
                            {
                                string claw_angleType = jGusset_Column_conn.GetString("type", "", -1);
                                if (claw_angleType.Contains("Column Flange"))
                                {
                                    claw_Angle_Type = ConnType.ColumnFlange;
                                }
                                else if (claw_angleType.Contains("Column Web"))
                                {
                                    claw_Angle_Type = ConnType.ColumnWeb;
                                }
                            }
                        }

                        geometricPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, claw_Angle_Type);

                        coorsys = new CoordinateSystem(this.cPrimaryConnection.fillerBeam.FixedCoordSystem.Origin, this.cPrimaryConnection.fillerBeam.OutVector, new Vector(0, 0, 1));

                        if (this.cPrimaryConnection.fillerBeam.OutVector.X < 0)
                        {
                            this.dHorizontalOffset = -1 * this.dHorizontalOffset;
                        }

                        this.cReferencePoint = Intersection.LineToPlane(this.cPrimaryConnection.fillerBeam.CenterLine, geometricPlane) + (new Point(this.dHorizontalOffset, this.dVerticalOffset, this.dout_of_plane_offset));

                        this.dHorizontalOffset = 0;
                        this.dVerticalOffset = 0;
                        this.dout_of_plane_offset = 0;
                        boltpos = "first";



                    }
                    else
                    {
                        coorsys = this.cBeam.FixedCoordSystem;
                        coorsys.AxisY = this.cBeam.RightVector;
                        coorsys.Origin = coorsys.Origin + ((this.cBeam.BeamHeight * -0.5) * this.cBeam.UpVector);
                        this.cReferencePoint = cReferencePoint + ((this.cBeam.BeamHeight * -0.5) * this.cBeam.UpVector);
                    }
                }
                else if (this.sBeamType == "GUSSET")
                {
                    // Gusset arrangements measure from the plate's own coordinate origin.
                    coorsys = this.cBeam.CoordSystem;
                    this.cReferencePoint = coorsys.Origin;
                }
                else if (this.sBeamType == "GUSSET_PLATE")
                {

                    // The intersection plane comes from the gusset plate's connection type, column
                    // web or otherwise column flange; the frame's X keeps only the X component of
                    // the filler's out vector, with global Y as Y.
                    GeometricPlane geomPlane = null;

                    if (this.cPrimaryConnection.gussetPlate != null)
                    {
                        if (this.cPrimaryConnection.gussetPlate.connType == ConnType.ColumnWeb)
                        {
                            geomPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, ConnType.ColumnWeb);

                        }
                        else
                        {
                            geomPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, ConnType.ColumnFlange);

                        }

                    }



                    coorsys = new CoordinateSystem(this.cPrimaryConnection.fillerBeam.FixedCoordSystem.Origin, new Vector(this.cPrimaryConnection.fillerBeam.OutVector.X, 0, 0), new Vector(0, 1, 0));


                    if (this.cPrimaryConnection.fillerBeam.OutVector.X < 0)
                    {
                        this.dHorizontalOffset = -1 * this.dHorizontalOffset;
                    }


                    this.cReferencePoint = Intersection.LineToPlane(this.cPrimaryConnection.fillerBeam.CenterLine, geomPlane) + (new Point(this.dHorizontalOffset, this.dVerticalOffset, this.dout_of_plane_offset));

                    this.dHorizontalOffset = 0;
                    this.dVerticalOffset = 0;
                    this.dout_of_plane_offset = 0;
                    boltpos = "first";
                }
                else if (this.sBeamType == "KNIFE_PLATE")
                {
                    // Knife plates repeat the gusset plate steps, including the check on the
                    // gusset plate for the plane type.
                    GeometricPlane geomPlane = null;

                    if (this.cPrimaryConnection.gussetPlate != null)
                    {
                        if (this.cPrimaryConnection.gussetPlate.connType == ConnType.ColumnWeb)
                        {
                            geomPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, ConnType.ColumnWeb);

                        }
                        else
                        {
                            geomPlane = this.cPrimaryConnection.GetIntersectionPlane(this.cPrimaryConnection.mainBeam, this.cPrimaryConnection.fillerBeam.OutVector, ConnType.ColumnFlange);

                        }

                    }



                    coorsys = new CoordinateSystem(this.cPrimaryConnection.fillerBeam.FixedCoordSystem.Origin, new Vector(this.cPrimaryConnection.fillerBeam.OutVector.X, 0, 0), new Vector(0, 1, 0));


                    if (this.cPrimaryConnection.fillerBeam.OutVector.X < 0)
                    {
                        this.dHorizontalOffset = -1 * this.dHorizontalOffset;
                    }

                    this.cReferencePoint = Intersection.LineToPlane(this.cPrimaryConnection.fillerBeam.CenterLine, geomPlane) + (new Point(this.dHorizontalOffset, this.dVerticalOffset, this.dout_of_plane_offset));

                    this.dHorizontalOffset = 0;
                    this.dVerticalOffset = 0;
                    this.dout_of_plane_offset = 0;
                    boltpos = "first";
                }


                // From here on, points given to Tekla and read from it are in this bolt frame
                // until the plane is switched again.
                TransformationPlane beamCoordSys = new TransformationPlane(coorsys);
                cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(beamCoordSys);



                // The reference point is converted from the original plane, while the vectors and
                // part centre points come from columnCoordSys; the two matrices differ only in the
                // parallel-to-height case.
                Matrix origToBeamMatrix = Util.MultiTransform(origCoordSys.TransformationMatrixToGlobal, beamCoordSys.TransformationMatrixToLocal);


                Matrix columnToBeamMatrix = Util.MultiTransform(columnCoordSys.TransformationMatrixToGlobal, beamCoordSys.TransformationMatrixToLocal);



                Point boltStartPoint = origToBeamMatrix.Transform(this.cReferencePoint);
                // The transformed right vector becomes defaultboltvector and the transformed out
                // vector becomes rightvector; GetBoltArray later uses rightvector as the row
                // direction.
                normalboltvector = Util.TransformVector(columnToBeamMatrix, normalboltvector);
                defaultboltvector = Util.TransformVector(columnToBeamMatrix, rightvector);
                rightvector = Util.TransformVector(columnToBeamMatrix, outvector);





                this.cBolts.cBoltedBeam.cPart = this.cBeam.Part;
                double theta = 0.0;
                double theta2 = 0.0;

                // Flange arrangements, and non-secondary column flange connections, use flange
                // thickness for the bolted beam; the rest use web thickness, each plus a fixed
                // tolerance.
                if (this.sBeamType == "MAIN_TOP_FLANGE" || this.sBeamType == "MAIN_BOTTOM_FLANGE")
                {
                    this.cBolts.cBoltedBeam.dPartThickness = this.cBeam.FlangeThickness + Constants.PLATE_OFFSET_TOLERANCE;
                }
                else if (this.sBeamType == "SEC_TOP_FLANGE" || this.sBeamType == "SEC_BOTTOM_FLANGE")
                {
                    this.cBolts.cBoltedBeam.dPartThickness = this.cBeam.FlangeThickness + Constants.PLATE_OFFSET_TOLERANCE;
                }
                else
                {

                    if (this.sBeamType != "SECONDARY" && cPrimaryConnection.eConnectionType == ConnType.ColumnFlange)
                    {
                        this.cBolts.cBoltedBeam.dPartThickness = this.cBeam.FlangeThickness + Constants.PLATE_OFFSET_TOLERANCE;
                    }
                    else
                    {
                        if (this.cPrimaryConnection.eConnectionType == ConnType.Simple
                        || this.cPrimaryConnection.eConnectionType == ConnType.Beam)
                        {
                            // theta is half the main web thickness, divided by the cosine of the
                            // filler's angle to the plane when skewed or sloped. Example: web 10
                            // gives 5, and at 30 degrees about 5.77.
                            theta = this.cPrimaryConnection.mainBeam.WebThickness * 0.5;

                            double fillerangle = this.cPrimaryConnection.fillerBeam.OutVector.GetAngleBetween(cPrimaryConnection.GetIntersectPlane().Normal);


                            if (this.cPrimaryConnection.bSkewed || this.cPrimaryConnection.bSloped)
                            {
                                double factor = 1 / Math.Cos(fillerangle);
                                theta = theta * factor;
                            }
                        }

                        if (this.cPrimaryConnection.bSkewed == true)
                        {
                            if (this.cPrimaryConnection.angleGroup != null)
                            {
                                if (this.sBeamType == "SECONDARY")
                                {
                                    // gg is how far the filler's right vector is from
                                    // perpendicular to the plane. Example: offset 60, theta 5,
                                    // diameter 20, gg 10 degrees give theta2 about 85 × 0.176 =
                                    // 15, so cut lengths grow by about 30.
                                    double gg = Math.Abs(this.cPrimaryConnection.fillerBeam.RightVector.GetAngleBetween(cPrimaryConnection.GetIntersectPlane().Normal) - (Math.PI / 2));

                                    theta2 = (this.dHorizontalOffset + theta + this.cBolts.dBoltDiameter) * Math.Abs(Math.Tan(gg));
                                }





                            }
                        }


                        this.cBolts.cBoltedBeam.dPartThickness = this.cBeam.WebThickness + Constants.PLATE_OFFSET_TOLERANCE;
                    }
                }

                // The bolted beam is added before the other parts, each of whose centre point is
                // first moved into the bolt frame.
                this.cBolts.AddBoltedPart(this.cBolts.cBoltedBeam);

                foreach (BoltedPart item in this.lTeklaParts)
                {
                    item.cCenterPoint = columnToBeamMatrix.Transform(item.cCenterPoint);
                    this.cBolts.AddBoltedPart(item);

                    // With a shop-bolt phase, each part takes the beam's phase, and angles or
                    // doublers, washers and shear plates get prefix and start number for that
                    // phase number from the connection's input variables.
                    if (phase != null)
                    {
                        item.cPart.SetPhase(phase);
                        int phaseNumber = phase.PhaseNumber;
                        if (item.ePartType == Log.PartType.LeftAngle || item.ePartType == Log.PartType.RightAngle)
                        {
                            item.cPart.PartNumber.Prefix = this.cPrimaryConnection.cInputVars.GetAnglePrefix(phaseNumber);
                            item.cPart.PartNumber.StartNumber = this.cPrimaryConnection.cInputVars.GetAngleStartNumber(phaseNumber);
                        }
                        else if (item.ePartType == Log.PartType.Doubler || item.ePartType == Log.PartType.PlateWasher|| item.ePartType == Log.PartType.ShearPlate)
                        {
                            item.cPart.PartNumber.Prefix = this.cPrimaryConnection.cInputVars.GetPartPrefix(phaseNumber);
                            item.cPart.PartNumber.StartNumber = this.cPrimaryConnection.cInputVars.GetPartStartNumber(phaseNumber);
                        }



                    }


                }

                // The beam's centre point lies half its thickness behind the start point along the
                // face normal.
                this.cBolts.cBoltedBeam.cCenterPoint = boltStartPoint + (-0.5 * this.cBolts.cBoltedBeam.dPartThickness * normalboltvector);


                // theta is passed as the web offset, which GetBoltArrayCenter only uses for
                // SECONDARY.
                Point columnBoltArrayCenter = this.GetBoltArrayCenter(boltStartPoint, theta, this.dHorizontalOffset, this.dVerticalOffset, this.dout_of_plane_offset);


                // Row direction rotated by dAngle: cos times rightvector minus sin times
                // defaultboltvector. Example: dAngle 0 gives rightvector unchanged.
                BoltArray tempbolt = this.GetBoltArray(columnBoltArrayCenter, new Vector((cos_webrotationangle * rightvector) + (-sin_webrotationangle * defaultboltvector)),boltpos);


                // Kept so the erection bolt arrays get the same rotation as the main array.
                Position.RotationEnum temprotateenum = tempbolt.Position.Rotation;

                tempbolt.PartToBoltTo = this.cBeam.Part;
                tempbolt.PartToBeBolted = this.cBeam.Part;


                // Flange arrangements bolt to the connection's main beam rather than cBeam.
                if (this.sBeamType == "MAIN_BOTTOM_FLANGE" || this.sBeamType == "MAIN_TOP_FLANGE")
                {
                    tempbolt.PartToBoltTo = this.cPrimaryConnection.mainBeam.Part;
                    tempbolt.PartToBeBolted = this.cPrimaryConnection.mainBeam.Part;
                }

                // False only for field bolts on beam types other than MAIN; passed on to the hole
                // setup.
                bool BoltToBeamChk = this.BoltToBeam();
                // Holes are set only if the bolt parameters were applied; a failed hole setup is
                // logged and thrown.
                if (this.cBolts.insertBoltParameters(tempbolt))
                {
                    tempbolt.SetUserProperty("BOLT_COMMENT", this.sboltComment);
                    if (!(this.cBolts.SetBoltArrayHoles(tempbolt, boltToBeam: BoltToBeamChk)))
                    {
                        cPrimaryConnection.LogError("Could not insert BoltArray in BeamBolts", Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);
                        throw new VelnotoException();
                    }

                    // Only shop bolts joining more than two parts with holes are recorded, once
                    // per beam and once per part bolted to.
                    if (this.cBolts.lBoltedParts.Count > 2 && this.cBolts.lHoles.Count > 0 && !this.cBolts.bFieldBolt)
                    {
                        int beamId = this.cBeam.Part.Identifier.ID;
                        if (!assemblyLists.ContainsKey(beamId))
                        {
                            assemblyLists.Add(beamId, new Tuple<bool, List<int>>(this.sBeamType == "SECONDARY", new List<int>()));
                        }

                        int boltToId = tempbolt.PartToBoltTo.Identifier.ID;
                        if (!assemblyLists[beamId].Item2.Contains(boltToId))
                        {
                            assemblyLists[beamId].Item2.Add(boltToId);
                        }
                    }


                    // Extra cut length for skew covers both sides, hence twice theta2.
                    if(theta2 > 0)
                    {
                        tempbolt.CutLength = tempbolt.CutLength + (2 * theta2);
                        tempbolt.Modify();
                    }

                    // The main array is rebuilt as an explicit position list without the erection
                    // positions. The plane is switched to the array's own system so positions can
                    // be read there, and addTranformationMatrix maps them into the bolt frame.
                    if(this.cErectionBolts.Count > 0)
                    {
                        Dictionary<KeyValuePair<int, int>, KeyValuePair<double, double>> tempBoltDict = new Dictionary<KeyValuePair<int, int>, KeyValuePair<double, double>>();

                        TransformationPlane tempPlane = new TransformationPlane(tempbolt.GetCoordinateSystem());

                        cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(tempPlane);

                        Matrix addTranformationMatrix = Util.MultiTransform(tempPlane.TransformationMatrixToGlobal, beamCoordSys.TransformationMatrixToLocal);

                        // Select reloads the array from the model so its bolt positions are
                        // available.
                        tempbolt.Select();

                        int localRows = tempbolt.GetBoltDistXCount();
                        int localCols = tempbolt.GetBoltDistYCount();

                        var tempPositions = tempbolt.BoltPositions;
                        int counter = 0;

                        // Positions are walked column by column, rows counting down, keyed (row,
                        // column) with X rounded to 2 decimals and Y to a whole number. Example: 3
                        // rows, 2 columns give keys (2,0),(1,0),(0,0),(2,1),(1,1),(0,1).
                        for (int i = 0; i <= localCols; i++)
                        {
                            for (int j = localRows; j >= 0; j--)
                            {
                                var pos = tempPositions[counter] as Point;
                                tempBoltDict.Add(new KeyValuePair<int, int>(j, i), new KeyValuePair<double, double>(Math.Round(pos.X, 2), Math.Round(pos.Y)));

                                counter = counter + 1;
                            }
                            if (tempPositions.Count == counter)
                                break;
                        }
                        // The copy takes every readable BoltGroup property by name except
                        // Identifier, then gets a new identifier so Insert creates a separate
                        // object.
                        BoltGroup source = tempbolt;
                        BoltXYList BACopy = new BoltXYList();

                        this.CopyPropertiesTo(source, BACopy);

                        BACopy.Identifier = new Tekla.Structures.Identifier();

                        // A position that matches an erection bolt becomes that bolt's one-bolt
                        // array, with a direction point 10 along X, converted to the bolt frame;
                        // the first matching bolt wins. Every other position is added to the copy
                        // in the array's own coordinates.
                        foreach (var item in tempBoltDict)
                        {
                            bool FoundCustomBolts = false;
                            foreach (erectionBolt custombolt in this.cErectionBolts)
                            {
                                BoltArray tempBA = new BoltArray();
                                if (item.Key.Key == custombolt.row)
                                {
                                    if (item.Key.Value == custombolt.column)
                                    {
                                        tempBA.FirstPosition = addTranformationMatrix.Transform(new Point(item.Value.Key, item.Value.Value, 0));
                                        tempBA.SecondPosition = addTranformationMatrix.Transform(new Point(item.Value.Key + 10, item.Value.Value, 0));


                                        tempBA.PartToBoltTo = this.cBeam.Part;
                                        tempBA.PartToBeBolted = this.cBeam.Part;

                                        tempBA.AddBoltDistX(0);
                                        tempBA.AddBoltDistY(0);

                                        custombolt.boltArrayList = tempBA;
                                        FoundCustomBolts = true;
                                        break;
                                    }
                                }
                            }

                            if(!(FoundCustomBolts))
                            {
                                BACopy.AddBoltDistX(item.Value.Key);
                                BACopy.AddBoltDistY(item.Value.Value);
                            }

                        }

                        // The original array is deleted and the copy inserted while the array's
                        // own plane is still current, since the copy's X and Y pairs are in that
                        // plane.
                        tempbolt.Delete();
                        BACopy.Insert();



                        if (theta2 > 0)
                        {
                            BACopy.CutLength = BACopy.CutLength + (2 * theta2);
                            BACopy.Modify();
                        }


                        // Back to the bolt frame, because the erection arrays' points were
                        // converted into it.
                        cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(beamCoordSys);



                        // Each erection bolt gets the main array's rotation, the bolted beam, the
                        // main beam centre point and its own parts moved into the bolt frame, then
                        // its holes; hole failure is logged and thrown, and the skew cut length
                        // applies here too.
                        foreach (erectionBolt item in this.cErectionBolts)
                        {
                            item.boltArrayList.Position.Rotation = temprotateenum;
                            item.qBolts.cBoltedBeam.cPart = this.cBeam.Part;
                            item.boltArrayList.PartToBoltTo = this.cBeam.Part;
                            item.boltArrayList.PartToBeBolted = this.cBeam.Part;

                            item.qBolts.AddBoltedPart(item.qBolts.cBoltedBeam);

                            item.qBolts.cBoltedBeam.cCenterPoint = cBolts.cBoltedBeam.cCenterPoint;


                            foreach (BoltedPart partItem in item.lTeklaPartsErection)
                            {
                                partItem.cCenterPoint = columnToBeamMatrix.Transform(partItem.cCenterPoint);
                                item.qBolts.AddBoltedPart(partItem);


                            }

                            if (item.qBolts.insertBoltParameters(item.boltArrayList))
                            {
                                if (!(item.qBolts.SetBoltArrayHoles(item.boltArrayList, boltToBeam: BoltToBeamChk)))
                                {
                                    cPrimaryConnection.LogError("Could not insert BoltArray in BeamBolts", Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);
                                    throw new VelnotoException();
                                }
                                if (theta2 > 0)
                                {
                                    item.boltArrayList.CutLength = item.boltArrayList.CutLength + (2 * theta2);
                                    item.boltArrayList.Modify();
                                }
                            }


                        }


                    }





                   


                }








                return;

            }
            catch (Exception e)
            {

                string log = string.Format(CultureInfo.InvariantCulture, "Unhandled exception was thrown in BoltBeam. Exception: {0}", e.ToString());

                cPrimaryConnection.LogError(log, Log.ErrLevel.Error, Log.PartType.BoltArrangement, sId);

                throw new VelnotoException();
            }
            finally
            {
                // Restores the plane saved at entry, whether the method returned or threw.
                cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(origCoordSys);
            }

        }


        /// <summary>
        /// Shop bolts always bolt to the beam; field bolts do so only for MAIN.
        /// </summary>
        public bool BoltToBeam()
        {
            if(this.cBolts.bFieldBolt)
            {
                if(this.sBeamType == "MAIN")
                {
                    return true;
                } 
                else
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies same-named properties using the compile-time types T and TU, so a source passed
        /// as BoltGroup contributes only BoltGroup properties. The destination's Identifier is
        /// never overwritten.
        /// </summary>
        public void CopyPropertiesTo<T, TU>(T source, TU dest)
        {
            var sourceProps = typeof(T).GetProperties().Where(x => x.CanRead).ToList();
            var destProps = typeof(TU).GetProperties()
                    .Where(x => x.CanWrite)
                    .ToList();

            foreach (var sourceProp in sourceProps)
            {
                // A destination property is written only if it is writable and has the same name
                // as a readable source property.
                if (destProps.Any(x => x.Name == sourceProp.Name))
                {
                    var p = destProps.First(x => x.Name == sourceProp.Name);
                    if (p != null && p.Name != "Identifier")
                    {
                        p.SetValue(dest, sourceProp.GetValue(source, null), null);
                    }
                }

            }

        }

    }
}
