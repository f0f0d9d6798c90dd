/*
 * Builds one plate washer from a JSON description and places it on a connection's main or filler
 * beam. The constructor resolves the connection from the shared map, reads size, offsets and
 * angle, and folds in the connection slope. Insert switches the work plane to that beam and
 * refreshes the connection. It then picks the face and the horizontal and vertical directions for
 * the connection type, inserts the plate and restores the previous work plane. The result is
 * returned as a BoltedPart so that later bolting can use the plate, its center point and its
 * thickness.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Velnoto.json;
using Tekla.Structures.Geometry3d;
using TSM = Tekla.Structures.Model;
using TSMUI = Tekla.Structures.Model.UI;

namespace Velnoto
{
    class PlateWasher
    {
        public int iConnectionId;
        public Connection cPrimaryConnection;
        Dictionary<int, Connection> dConnectionMap;
        public TSM.Model cModel;

        /// <summary>
        /// Parsed from the JSON object's name in the constructor; int.TryParse overwrites the -1
        /// with 0 when the name is not an integer.
        /// </summary>
        public int iId = -1;

        bool bSecondary;
        string sSide;

        double dHorizontalOffset;
        double dVerticalOffset;

        double dWidth;
        double dHeight;
        double dThickness;
        double dAngle;

        public QBeam cBeam;

        TSM.Beam cPlate;

        /// <summary>
        /// Counter used in the plate's label; it starts at 0 for each instance and is increased
        /// after each Insert.
        /// </summary>
        int WasherNumber = 0;

        public PlateWasher(ModelT modelt, int componentid, JsonNamedValue jPWObj, Dictionary<int, Connection> connectionMap)
        {
            dConnectionMap = connectionMap;
            cModel = modelt.cModel;
            int.TryParse(jPWObj.sName, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out iId);

            iConnectionId = jPWObj.GetInt("connection_id", 0);
            // A connection id missing from the map is logged and raised as VelnotoException, so
            // construction fails instead of leaving cPrimaryConnection unset.
            if (dConnectionMap.ContainsKey(iConnectionId) == false)
            {
                Log.Instance.WriteError(componentid, iConnectionId, String.Empty, String.Empty, Log.PartType.PlateWasher, 0, "Couldn't find connection: " + iConnectionId + "in component for BoltArray.", Log.ErrLevel.Error);
                throw new VelnotoException();
            }
            cPrimaryConnection = dConnectionMap[iConnectionId];
            bSecondary = jPWObj.GetInt("secondary", 0) > 0;
            sSide = jPWObj.GetString("side", "");

            dHorizontalOffset = jPWObj.GetDouble("horizontal_offset", 0);
            dVerticalOffset = jPWObj.GetDouble("vertical_offset", 0);
            dAngle = jPWObj.GetDouble("angle", 0);

            // For sloped connections that have an angle group, the slope in radians is folded into
            // the angle in degrees, so 0.1 rad adds or removes about 5.73 degrees. On the
            // secondary side the sign follows the filler beam's direction.
            if (cPrimaryConnection.angleGroup != null && cPrimaryConnection.bSloped)
            {
                if (bSecondary)
                {
                    if (cPrimaryConnection.fillerBeam.TrueDirection)
                    {
                        dAngle -= cPrimaryConnection.dSlope * 180 / Math.PI;
                    }
                    else
                    {
                        dAngle += cPrimaryConnection.dSlope * 180 / Math.PI;
                    }
                }
                else
                {
                    dAngle += cPrimaryConnection.dSlope * 180 / Math.PI;
                }
            }

            dWidth = jPWObj.GetDouble("width", 0);
            dHeight = jPWObj.GetDouble("height", 0);
            dThickness = jPWObj.GetDouble("thickness", 0);

            //primary main beam or filler beam 
            if (bSecondary)
            {
                cBeam = cPrimaryConnection.fillerBeam;
            }
            else
            {
                cBeam = cPrimaryConnection.mainBeam;
            }
        }

        public BoltedPart Insert()
        {
            // The current work plane is saved so it can be restored after the washer is placed in
            // the coordinate system of the beam it sits on.
            TSM.TransformationPlane oOriginalTransformationPlane = cModel.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            if (bSecondary)
            {
                TSM.TransformationPlane oTransformationplane = new TSM.TransformationPlane(cPrimaryConnection.fillerBeam.Part.GetCoordinateSystem());
                cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(oTransformationplane);
            }
            else
            {
                TSM.TransformationPlane oTransformationplane = new TSM.TransformationPlane(cPrimaryConnection.mainBeam.Part.GetCoordinateSystem());
                cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(oTransformationplane);
            }
            
            //Need to make sure the connection has been updated since we've moved the transformation plane
            cPrimaryConnection.Update();


            GeometricPlane geometricPlane;
            if (sSide == "FAR")
            {
                if (dConnectionMap.Count > 1)
                {
                    //FAR plate washers are not supported in components with multiple connections.
                    Log.Instance.WriteError(cPrimaryConnection.iComponentID, iConnectionId, cPrimaryConnection.mainBeam.Guid, cPrimaryConnection.fillerBeam.Guid, Log.PartType.PlateWasher, 0, "FAR plate-washer in multi-connection component.", Log.ErrLevel.Error);
                    throw new VelnotoException();
                }
                // The FAR face is the intersection plane moved back through the main beam's web
                // thickness, with its normal reversed so it faces away from the web.
                GeometricPlane origPlane = cPrimaryConnection.GetIntersectionPlane();
                geometricPlane = new GeometricPlane(origPlane.Origin + -cPrimaryConnection.mainBeam.WebThickness * origPlane.Normal, -1 * origPlane.Normal);
            }
            else
            {
                geometricPlane = cPrimaryConnection.GetOuterPlane(bSecondary, sSide);
            }



            Point RefPnt = cPrimaryConnection.GetRefPoint();
            Vector HorzVector;
            Vector VertVector;

            // HorzVector and VertVector map the JSON horizontal and vertical offsets onto beam
            // axes. Which axes and signs are used depends on the side, the connection type and
            // where the filler beam lies relative to cBeam.
            if (bSecondary)
            {
                HorzVector = cBeam.OutVector;
                VertVector = -1 * cBeam.UpVector;
            }
            else if (cPrimaryConnection.eConnectionType == ConnType.Beam)
            {
                if (cPrimaryConnection.fillerBeam.TrueDirection)
                {
                    HorzVector = cBeam.OutVector;
                    VertVector = -1 * cBeam.UpVector;
                }
                else
                {
                    HorzVector = -1 * cBeam.OutVector;
                    VertVector = -1 * cBeam.UpVector;
                }
            }
            else if (cPrimaryConnection.eConnectionType == ConnType.Column)
            {
                // The XOR gives +UpVector when exactly one of two things holds: the filler beam is
                // to the right, or the side is LEFT; otherwise the direction is flipped.
                if (cBeam.FillerBeamToRight(cPrimaryConnection.fillerBeam) ^ sSide == "LEFT")
                {
                    HorzVector = cBeam.UpVector;
                    VertVector = -1 * cBeam.OutVector;
                }
                else
                {
                    HorzVector = -1 * cBeam.UpVector;
                    VertVector = -1 * cBeam.OutVector;
                }

            }
            else if (cPrimaryConnection.eConnectionType == ConnType.ColumnFlange)
            {
                if (cBeam.FillerBeamAbove(cPrimaryConnection.fillerBeam))
                {
                    HorzVector = -1 * cBeam.RightVector;
                    VertVector = -1 * cBeam.OutVector;
                }
                else
                {
                    HorzVector = cBeam.RightVector;
                    VertVector = -1 * cBeam.OutVector;
                }

            }
            else if (cPrimaryConnection.eConnectionType == ConnType.Embed)
            {
                if (cBeam.FillerBeamToRight(cPrimaryConnection.fillerBeam) ^ sSide == "LEFT")
                {
                    HorzVector = cBeam.UpVector;
                    VertVector = -1 * cBeam.OutVector;
                }
                else
                {
                    HorzVector = -1 * cBeam.UpVector;
                    VertVector = -1 * cBeam.OutVector;
                }
            }
            else
            {
                // Unhandled connection types restore the work plane and return null without
                // inserting a plate.
                cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(oOriginalTransformationPlane);
                return null;
            }



            Point centerPoint = RefPnt + dHorizontalOffset * HorzVector + dVerticalOffset * VertVector;

            // The offset point is projected onto the chosen face and then moved along its normal
            // by half the thickness plus a small tolerance, so the plate's middle plane sits just
            // off the face.
            centerPoint = Projection.PointToPlane(centerPoint, geometricPlane);
            centerPoint = centerPoint + geometricPlane.Normal * (0.5 * dThickness + Constants.PLATE_OFFSET_TOLERANCE);

            cPlate = new TSM.Beam();
            // The profile uses thickness and width rounded to three decimals, so 12.7 and 100 give
            // PL12.7X100; the plate's length runs from StartPoint to EndPoint and equals dHeight.
            cPlate.Profile.ProfileString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "PL{0}X{1}", Math.Round(dThickness, 3), Math.Round(dWidth, 3));
            cPlate.Position.Plane = TSM.Position.PlaneEnum.MIDDLE;
            cPlate.Name = "PLATE WASHER";

            // Column-flange washers on the main beam use TOP rotation; every other case uses
            // FRONT.
            if (bSecondary == false && cPrimaryConnection.eConnectionType == ConnType.ColumnFlange)
            {
                cPlate.Position.Rotation = TSM.Position.RotationEnum.TOP;
            }
            else
            {
                cPlate.Position.Rotation = TSM.Position.RotationEnum.FRONT;
            }

            cPlate.Position.Depth = TSM.Position.DepthEnum.MIDDLE;
            cPlate.Material.MaterialString = cPrimaryConnection.cInputVars.sShearPlateMat;
            
            if (dAngle == 0)
            {
                cPlate.StartPoint = centerPoint + 0.5 * dHeight * VertVector;
                cPlate.EndPoint = centerPoint - 0.5 * dHeight * VertVector;
            }
            else
            {
                // Start and end stay dHeight apart and are rotated about centerPoint in the plane
                // of the two vectors; at 90 degrees the start lands 0.5 * dHeight along
                // -HorzVector. The sign is flipped for secondary washers on a filler beam running
                // in its true direction.
                double rotation_angle = dAngle * Math.PI / (180.0);
                if (bSecondary && cPrimaryConnection.fillerBeam.TrueDirection)
                {
                    rotation_angle *= -1;
                }
                double cos_angle = Math.Cos(rotation_angle);
                double sin_angle = Math.Sin(rotation_angle);
                cPlate.StartPoint = centerPoint + 0.5 * cos_angle * dHeight * VertVector + (-(0.5) * sin_angle * dHeight) * HorzVector;
                cPlate.EndPoint = centerPoint + (-0.5) * cos_angle * dHeight * VertVector + 0.5 * sin_angle * dHeight * HorzVector;
            }


            cPlate.SetLabel("PlateWasher" + WasherNumber);
            WasherNumber++;
            cPlate.Insert();

            cModel.GetWorkPlaneHandler().SetCurrentTransformationPlane(oOriginalTransformationPlane);

            // Re-reads the inserted plate after the original work plane is restored, so the
            // StartPoint passed on as the center point is expressed in that plane.
            cPlate.Select();

            // The returned part carries standard holes and the plate-washer hole tolerance for the
            // bolting step.
            return new BoltedPart { ePartType = Log.PartType.PlateWasher, cPart = cPlate, cCenterPoint = cPlate.StartPoint, dPartThickness = dThickness, eHoleType = HoleType.STD, dHoleTolerance = Constants.PLATE_WASHERS.HOLE_TOLERANCE };
        }
    }
}
