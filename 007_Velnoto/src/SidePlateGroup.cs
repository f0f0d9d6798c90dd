/*
 * Builds the set of side connection, filler and deck-support plates that belong to one connection
 * from a JSON group object, then inserts them into the model and answers bolted-part queries for
 * them. The constructor registers the group with its Connection: it hands over its Part method as
 * the connection's part source and adds its GetBoltedParts method to the connection's list of
 * bolted-part callbacks. Each plate is wrapped in a SidePlate that is told its position and shares
 * the doubler lookup. InsertSidePlates is a separate step that picks a material per plate role.
 * Slot is a small holder for slot dimensions read from JSON.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;
using Microsoft.Win32;
using Point = Tekla.Structures.Geometry3d.Point;
using Vector = Tekla.Structures.Geometry3d.Vector;
using Line = Tekla.Structures.Geometry3d.Line;
using Velnoto.json;

namespace Velnoto
{
    public class SidePlateGroup
    {
        /// <summary>
        /// Flange filler plates come from the "fillerPlates" entries, so there can be several per
        /// flange; every other plate role holds at most one plate and stays null when the JSON does
        /// not supply it.
        /// </summary>
        public List<SidePlate> cTopFlangeFillerPlate = new List<SidePlate>(); // Top Flange Filler Plate
        public List<SidePlate> cBottomFlangeFillerPlate = new List<SidePlate>(); // Bottom Flange Filler Plate

        public Connection connection;
        public int iId;
        public SidePlate cTopFlangeSideConnPlate;
        public SidePlate cBottomFlangeSideConnPlate;
        public SidePlate cNearWebSideConnPlate;
        public SidePlate cFarWebSideConnPlate;
        public SidePlate cNearWebFillerPlate;
        public SidePlate cFarWebFillerPlate;
        public SidePlate cTopDeckSupportPlate;
        public List<JsonNamedValue> fillerPlatesTop;
        public List<JsonNamedValue> fillerPlatesBot;
        public GeometricPlane cIntersectionPlane;

        /// <summary>
        /// Every plate key is optional; a plate is built only when its JSON value is an object, so
        /// a missing key or a plain scalar value leaves that field null and later code skips it.
        /// </summary>
        public SidePlateGroup(Connection conn, JsonNamedValue jSidePlateGroupObj, Dictionary<int, Doubler> doublers)
        {
            connection = conn;
            // This replaces the connection's part delegate rather than adding to it, so the
            // connection then reports this group's first plate, as chosen by Part.
            connection.Part = new GetPart(Part);
            // Appended, not assigned, so the bolted-part lookups of other groups already
            // registered on the same connection are kept.
            connection.lGetBoltedParts.Add(GetBoltedParts);

            iId = jSidePlateGroupObj.GetInt("id");

            if (jSidePlateGroupObj.GetNamedValue("top_flange_side_connection_plate_id") is JsonNamedValue jTopSideConnPlate)
            {
                if (jTopSideConnPlate.Type == JValueType.jobject)
                    cTopFlangeSideConnPlate = new SidePlate(this, jTopSideConnPlate, SidePlate.SidePlatePos.TopFlange, doublers);
            }
            if (jSidePlateGroupObj.GetNamedValue("bottom_flange_side_connection_plate_id") is JsonNamedValue jBottomSideConnPlate)
            {
                if (jBottomSideConnPlate.Type == JValueType.jobject)
                    cBottomFlangeSideConnPlate = new SidePlate(this, jBottomSideConnPlate, SidePlate.SidePlatePos.BottomFlange, doublers);
            }
            if (jSidePlateGroupObj.GetNamedValue("near_web_side_connection_plate_id") is JsonNamedValue jNearWebSideConnPlate)
            {
                if (jNearWebSideConnPlate.Type == JValueType.jobject)
                    cNearWebSideConnPlate = new SidePlate(this, jNearWebSideConnPlate, SidePlate.SidePlatePos.NearWeb, doublers);
            }
            if (jSidePlateGroupObj.GetNamedValue("far_web_side_connection_plate_id") is JsonNamedValue jFarWebSideConnPlate)
            {
                if (jFarWebSideConnPlate.Type == JValueType.jobject)
                    cFarWebSideConnPlate = new SidePlate(this, jFarWebSideConnPlate, SidePlate.SidePlatePos.FarWeb, doublers);
            }
            jSidePlateGroupObj.GetNamedValue("top_flange_filler_plate_id");
            if (jSidePlateGroupObj.GetNamedValue("near_web_filler_plate_id") is JsonNamedValue jNearWebFillerPlate)
            {
                if (jNearWebFillerPlate.Type == JValueType.jobject)
                    cNearWebFillerPlate = new SidePlate(this, jNearWebFillerPlate, SidePlate.SidePlatePos.NearWebFiller, doublers);
            }
            if (jSidePlateGroupObj.GetNamedValue("far_web_filler_plate_id") is JsonNamedValue jFarWebFillerPlate)
            {
                if (jFarWebFillerPlate.Type == JValueType.jobject)
                    cFarWebFillerPlate = new SidePlate(this, jFarWebFillerPlate, SidePlate.SidePlatePos.FarWebFiller, doublers);
            }
            if (jSidePlateGroupObj.GetNamedValue("top_deck_support_plate_id") is JsonNamedValue jTopDeckSupportPlate)
            {
                if (jTopDeckSupportPlate.Type == JValueType.jobject)
                    cTopDeckSupportPlate = new SidePlate(this, jTopDeckSupportPlate, SidePlate.SidePlatePos.TopDeckSupport, doublers);
            }

            // Flange fillers are read only when "fillerPlates" is an object; each entry goes into
            // the top or bottom list according to its placement, and an entry with a missing
            // placement (read as an empty string) or any other placement is dropped.
            if (jSidePlateGroupObj.GetNamedValue("fillerPlates") is JsonNamedValue jFillerPlates)
            {
                if (jFillerPlates.Type == JValueType.jobject)
                {
                    foreach (var obj in jSidePlateGroupObj.GetList("fillerPlates"))
                    {
                        string placement = obj.GetString("placement", string.Empty);
                        if (placement == "TOP_FLANGE_OUTER_FACE")
                        {
                            cTopFlangeFillerPlate.Add(new SidePlate(this, obj, SidePlate.SidePlatePos.TopFlangeFiller, doublers));
                        }
                        else if (placement == "BOTTOM_FLANGE_OUTER_FACE")
                        {
                            cBottomFlangeFillerPlate.Add(new SidePlate(this, obj, SidePlate.SidePlatePos.BottomFlangeFiller, doublers));
                        }
                    }
                }  
            }
        }

        public Log.PartType PartType => Log.PartType.AngleGroup;

        /// <summary>
        /// Returns the model object of the first plate found in a fixed priority order: flange side
        /// plates, web side plates, the first top and then bottom flange filler, web fillers, and
        /// finally the deck support plate. For example, a group holding only a far web filler and a
        /// deck support plate returns the far web filler's plate. Returns null when the group has
        /// no plates at all.
        /// </summary>
        public ModelObject Part()
        {
            if (cTopFlangeSideConnPlate != null)
                return cTopFlangeSideConnPlate.cPlate;
            else if (cBottomFlangeSideConnPlate != null)
                return cBottomFlangeSideConnPlate.cPlate;
            else if (cNearWebSideConnPlate != null)
                return cNearWebSideConnPlate.cPlate;
            else if (cFarWebSideConnPlate != null)
                return cFarWebSideConnPlate.cPlate;
            else if (cTopFlangeFillerPlate.Count > 0)
                return cTopFlangeFillerPlate[0].cPlate;
            else if (cBottomFlangeFillerPlate.Count > 0)
                return cBottomFlangeFillerPlate[0].cPlate;
            else if (cNearWebFillerPlate != null)
                return cNearWebFillerPlate.cPlate;
            else if (cFarWebFillerPlate != null)
                return cFarWebFillerPlate.cPlate;
            else if (cTopDeckSupportPlate != null)
                return cTopDeckSupportPlate.cPlate;
            else
                return null;
        }

        /// <summary>
        /// Inserts every plate that exists. Side connection plates and both web fillers use the
        /// moment plate material, flange fillers use the shim plate material, and the deck support
        /// plate uses its own deck support material, all taken from the connection's input
        /// variables.
        /// </summary>
        public void InsertSidePlates()
        {
            // Side Connection Plates
            if (cTopFlangeSideConnPlate != null)
                cTopFlangeSideConnPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);
            if (cBottomFlangeSideConnPlate != null)
                cBottomFlangeSideConnPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);
            if (cNearWebSideConnPlate != null)
                cNearWebSideConnPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);
            if (cFarWebSideConnPlate != null)
                cFarWebSideConnPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);

            // Filler Plates
            if (cTopFlangeFillerPlate.Count > 0)
            {
                foreach (var cPlate in cTopFlangeFillerPlate)
                    cPlate.Insert(connection, connection.cInputVars.sShimPlateMat);
            }
            if (cBottomFlangeFillerPlate.Count > 0)
            {
                foreach (var cPlate in cBottomFlangeFillerPlate)
                    cPlate.Insert(connection, connection.cInputVars.sShimPlateMat);
            }
            if (cNearWebFillerPlate != null)
                cNearWebFillerPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);
            if (cFarWebFillerPlate != null)
                cFarWebFillerPlate.Insert(connection, connection.cInputVars.sMomentPlateMat);

            // Deck Support Plate
            if (cTopDeckSupportPlate != null)
            {
                cTopDeckSupportPlate.Insert(connection, connection.cInputVars.sDeckSupportMat);
                // The deck support weld is made only after the plate has been inserted on the line
                // above, so that the weld works on a plate that is already in the model.
                cTopDeckSupportPlate.WeldTopDeckSupportPlate(connection);
            }
        }

        /// <summary>
        /// Called through the connection's callback list. The partType string picks which plate or
        /// plates add their entries to partsList, and only the BeamBolts' cBolts are handed on. The
        /// tested strings are all different, so one call matches at most one branch. For example,
        /// "NearSideConnectionPlate" and "NearWeb" both reach the near web side plate. An
        /// unrecognised partType, or a role whose plate is absent, leaves the list unchanged.
        /// </summary>
        public void GetBoltedParts(ref List<BoltedPart> partsList, BeamBolts beambolts, QBolts qBolts, string partType, string beamType, bool isMainPart)
        {
            if (partType == "TopFlange" && cTopFlangeSideConnPlate != null)
            {
                cTopFlangeSideConnPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.TopFlange, isMainPart);
            }
            if (partType == "BottomFlange" && cBottomFlangeSideConnPlate != null)
            {
                cBottomFlangeSideConnPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.BottomFlange, isMainPart);
            }

            if ((partType == "NearWeb" || partType == "NearSideConnectionPlate") && cNearWebSideConnPlate != null)
            {
                cNearWebSideConnPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.NearWeb, isMainPart);
            }
            if ((partType == "FarWeb" || partType == "FarSideConnectionPlate") && cFarWebSideConnPlate != null)
            {
                cFarWebSideConnPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.FarWeb, isMainPart);
            }

            // Filler Plates
            if (partType == "TopFillerPlate" && cTopFlangeFillerPlate.Count > 0)
            {
                foreach (var cPlate in cTopFlangeFillerPlate)
                    cPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.TopFlangeFiller, isMainPart);
            }
            if (partType == "BottomFillerPlate" && cBottomFlangeFillerPlate.Count > 0)
            {
                foreach (var cPlate in cBottomFlangeFillerPlate)
                    cPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.BottomFlangeFiller, isMainPart);
            }
            if (partType == "NearWebFiller" && cNearWebFillerPlate != null)
                cNearWebFillerPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.NearWebFiller, isMainPart);
            if (partType == "FarWebFiller" && cFarWebFillerPlate != null)
                cFarWebFillerPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.FarWebFiller, isMainPart);

            // Deck Support Plate
            if (partType == "TopDeckSupport" && cTopDeckSupportPlate != null)
                cTopDeckSupportPlate.GetBoltedParts(ref partsList, beambolts.cBolts, SidePlate.SidePlatePos.TopDeckSupport, isMainPart);
        }
    }

    /// <summary>
    /// Holds slot dimensions read from JSON; the parameterless constructor leaves every value at
    /// zero for the caller to set.
    /// </summary>
    public class Slot
    {
        public double dLength; // actual length of major diameter
        public double dWidth; // actual length of minor diameter
        public double dRadius;
        /// <summary>
        /// Measured from the beam centerline, while dEdgeOffset is measured from the plate edge.
        /// </summary>
        public double dCenterlineOffset; // from centerline of beam
        public double dEdgeOffset; // from edge of plate

        public Slot() { }
        public Slot(JsonNamedValue jSlotObj)
        {
            dLength = jSlotObj.GetDouble("length");
            dWidth = jSlotObj.GetDouble("width");
            dRadius = jSlotObj.GetDouble("radius");
            dCenterlineOffset = jSlotObj.GetDouble("centerline_offset");
            dEdgeOffset = jSlotObj.GetDouble("edge_offset");
            // A zero length or width falls back to the full diameter of the end radius, so a round
            // hole can be given by its radius alone. For example, radius 11 with no length or
            // width gives a length of 22 and a width of 22.
            if (dLength == 0)
                dLength = 2 * dRadius;
            if (dWidth == 0)
                dWidth = 2 * dRadius;
        }
    }
}
