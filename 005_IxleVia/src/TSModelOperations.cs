/*
 * Two parts work here. TeklaEventManager ties the Windows Forms application's lifetime to a
 * running Tekla Structures session: SetListeners subscribes to the exit event, PauseListener and
 * ContinueListener toggle a flag that the exit handler reads, and Unregister drops the
 * subscription. TSModelOperations holds static helpers that fold a beam's or column's offset and
 * position settings into its start and end points and orient it in a fixed direction. It also
 * finds, among candidate plates, one that runs parallel to a main beam in plan and whose line
 * crosses a filler beam near one of its ends, using the angle, distance and span checks further
 * down.
 */
using System;
using System.Linq;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using TEK = Tekla.Structures.Model;
namespace IxleVia
{
    /// <summary>
    /// Keeps one Events subscription and a pause flag, and logs each transition through the trace
    /// log passed to the constructor.
    /// </summary>
    internal class TeklaEventManager
    {
        /// <summary>
        /// Null before SetListeners, after the exit event fires and after a successful Unregister.
        /// </summary>
        private Tekla.Structures.Model.Events events;
        /// <summary>
        /// Starts false, so an exit event closes the application unless PauseListener was called
        /// first.
        /// </summary>
        private bool paused;
        public Velnoto.TraceLog traceLog;
        public TeklaEventManager(Velnoto.TraceLog tracelog)
        {
            traceLog = tracelog;
        }

        /// <summary>
        /// Returns an empty string when no model connection is available, otherwise the open
        /// model's name.
        /// </summary>
        public string GetModelName()
        {
            Tekla.Structures.Model.Model VelnotoModel = new Model();
            string ModelName = string.Empty;
            if (VelnotoModel.GetConnectionStatus())
            {
                ModelName = VelnotoModel.GetInfo().ModelName;
            }

            return ModelName;
        }

        /// <summary>
        /// Returns false and shows a message box when Tekla can't be reached; callers should check
        /// the result before relying on the exit event.
        /// </summary>
        public bool SetListeners()
        {
            Tekla.Structures.Model.Model VelnotoModel = new Model();

            if (VelnotoModel.GetConnectionStatus() == false)
            {
                traceLog.Log("Oops! Couldn't connect to Tekla.");

                System.Windows.Forms.MessageBox.Show("Oops! Could not connect to Tekla.");

                return false;
            }

            // The first Events instance is only used to call UnRegister; the handler is attached
            // to a second, new instance.
            events = new Tekla.Structures.Model.Events();
            events.UnRegister();
            events = new Tekla.Structures.Model.Events();
            // The handler has to be attached before Register for the exit event to reach it.
            events.TeklaStructuresExit += new Events.TeklaStructuresExitDelegate(eventsTeklaExit);
            events.Register();

            return true;
        }

        /// <summary>
        /// Clearing events here makes a later Unregister skip the UnRegister call.
        /// </summary>
        private void eventsTeklaExit()
        {
            traceLog.Log("Event: eventsTeklaExit.");

            events = null;

            if (paused == false)
            {
                traceLog.Log("We are not paused. Exiting.");
                System.Windows.Forms.Application.Exit();
            }
        }

        public void PauseListener()
        {
            traceLog.Log("Listener paused.");
            paused = true;
        }

        public void ContinueListener()
        {
            traceLog.Log("Listener continued.");
            paused = false;
        }

        /// <summary>
        /// Does nothing when there is no connection or no active subscription; if UnRegister
        /// throws, the exception is dropped and events keeps its value.
        /// </summary>
        public void Unregister()
        {
            Tekla.Structures.Model.Model VelnotoModel = new Model();

            if (VelnotoModel.GetConnectionStatus() == false)
            {
                return;
            }

            if (events != null)
            {
                try
                {
                    traceLog.Log("Listener events unregistered.");
                    events.UnRegister();
                    events = null;
                }
                catch { }
            }
        }
    }
    /// <summary>
    /// Holds only static members and is never instantiated.
    /// </summary>
    public abstract class TSModelOperations
    {
        /// <summary>
        /// Works in three stages, each saving with Modify: fold the offsets into the points,
        /// reverse the beam when it points toward negative X or Y, then fold the plane and depth
        /// settings into the geometry so the beam ends at MIDDLE plane and BEHIND depth with zero
        /// offsets.
        /// </summary>
        public static void BeamPartPosition(Beam Beam)
        {
            string Plane, Rotation;
            bool flag;
            // Offsets are folded into the points only when PartType.BEAMPROFTYPE accepts the beam.
            if (PartType.BEAMPROFTYPE(Beam))
            {
                // Rounding to two decimals makes tiny offsets count as zero: 0.004 rounds to 0 and
                // is left alone.
                double SPX = Math.Round(Beam.StartPointOffset.Dx, 2);
                double SPY = Math.Round(Beam.StartPointOffset.Dy, 2);
                double SPZ = Math.Round(Beam.StartPointOffset.Dz, 2);
                double EPX = Math.Round(Beam.EndPointOffset.Dx, 2);
                double EPY = Math.Round(Beam.EndPointOffset.Dy, 2);
                double EPZ = Math.Round(Beam.EndPointOffset.Dz, 2);
                // Unit direction from start to end in plan; only its X and Y parts are used below.
                Vector dirvector = new Vector(Beam.EndPoint - Beam.StartPoint);
                dirvector.Normalize();
                // Only a negative start Dx is folded. With direction (1,0,0), start X 1000 and Dx
                // -50, the start moves to X 950, extending the beam backwards.
                if (SPX < 0)
                {
                    Beam.StartPointOffset.Dx = 0;
                    Beam.StartPoint = new Point(Beam.StartPoint.X + dirvector.X * SPX, Beam.StartPoint.Y + dirvector.Y * SPX, Beam.StartPoint.Z);
                    Beam.Modify();
                }
                if (SPY != 0)
                {
                    Beam.StartPointOffset.Dy = 0;
                    // Dy is applied along the plan normal (-dirY, dirX). With direction (1,0), Dy
                    // 20 raises the start's Y by 20.
                    Beam.StartPoint = new Point(Beam.StartPoint.X + -dirvector.Y * SPY, Beam.StartPoint.Y + dirvector.X * SPY, Beam.StartPoint.Z);
                    Beam.Modify();
                }
                if (SPZ != 0)
                {
                    Beam.StartPointOffset.Dz = 0;
                    Beam.StartPoint = new Point(Beam.StartPoint.X, Beam.StartPoint.Y, Beam.StartPoint.Z + SPZ);
                    Beam.Modify();
                }
                // Recomputed from end to start because the start point may have moved above.
                dirvector = new Vector(Beam.StartPoint - Beam.EndPoint);
                dirvector.Normalize();
                // Only a positive end Dx is folded. With start (0,0), end (1000,0) and Dx 30, the
                // vector is (-1,0) and the end moves to X 1030.
                if (EPX > 0)
                {
                    Beam.EndPointOffset.Dx = 0;
                    Beam.EndPoint = new Point(Beam.EndPoint.X + -dirvector.X * EPX, Beam.EndPoint.Y + -dirvector.Y * EPX, Beam.EndPoint.Z);
                    Beam.Modify();
                }
                if (EPY != 0)
                {
                    Beam.EndPointOffset.Dy = 0;
                    // (dirY, -dirX) on the reversed vector gives the same plan normal as on the
                    // start side, so both ends shift to the same side.
                    Beam.EndPoint = new Point(Beam.EndPoint.X + dirvector.Y * EPY, Beam.EndPoint.Y + -dirvector.X * EPY, Beam.EndPoint.Z);
                    Beam.Modify();
                }
                if (EPZ != 0)
                {
                    Beam.EndPointOffset.Dz = 0;
                    Beam.EndPoint = new Point(Beam.EndPoint.X, Beam.EndPoint.Y, Beam.EndPoint.Z + (EPZ));
                    Beam.Modify();
                }
            }

            // Captured as strings before any flip, so the channel plane test below can compare the
            // original rotation with the flipped one.
            Plane = Beam.Position.Plane.ToString();
            Rotation = Beam.Position.Rotation.ToString();

            // FlagXY is set for a beam running mostly along X whose end lies at a lower X, and
            // flag for one running mostly along Y whose end lies at a lower Y. With start (1000,0)
            // and end (0,200) FlagXY is true; when |dx| equals |dy| neither is set.
            bool FlagXY = (Math.Round(Beam.EndPoint.X) < Math.Round(Beam.StartPoint.X)) & (Math.Abs(Beam.StartPoint.X - Beam.EndPoint.X) > (Math.Abs(Beam.StartPoint.Y - Beam.EndPoint.Y)));
            flag = (Math.Round(Beam.EndPoint.Y) < Math.Round(Beam.StartPoint.Y)) & (Math.Abs(Beam.StartPoint.X - Beam.EndPoint.X) < (Math.Abs(Beam.StartPoint.Y - Beam.EndPoint.Y)));
            // Swapping the ends makes the beam point toward positive X or Y. For channel profiles
            // TOP and BELOW, or FRONT and BACK, are exchanged first, since reversing the ends
            // turns the section over.
            if (FlagXY||flag)
            {
                if (PartType.CHANNELPROFTYPE(Beam))
                {
                    if (Beam.Position.Rotation == Position.RotationEnum.TOP || Beam.Position.Rotation == Position.RotationEnum.BELOW)
                    {
                        // A rotation that isn't TOP (so BELOW here) becomes TOP, and TOP becomes
                        // BELOW; after this change the FRONT/BACK test below can't match.
                        Beam.Position.Rotation = (Beam.Position.Rotation != Position.RotationEnum.TOP) ? Beam.Position.Rotation = Position.RotationEnum.TOP : Beam.Position.Rotation = Position.RotationEnum.BELOW;
                    }
                    if (Beam.Position.Rotation == TEK.Position.RotationEnum.FRONT || Beam.Position.Rotation == TEK.Position.RotationEnum.BACK)
                    {
                        Beam.Position.Rotation = (Beam.Position.Rotation != Position.RotationEnum.FRONT) ? Beam.Position.Rotation = Position.RotationEnum.FRONT : Beam.Position.Rotation = Position.RotationEnum.BACK;
                    }
                }

                // A new Point holds the old start coordinates while the ends are exchanged.
                Point tmp = new Point(Beam.StartPoint.X, Beam.StartPoint.Y, Beam.StartPoint.Z);
                Beam.StartPoint = Beam.EndPoint;
                Beam.EndPoint = tmp;
                Beam.Modify();
            }

            // Runs when the plane offset is non-zero or the plane isn't MIDDLE.
            if ((Math.Abs(Beam.Position.PlaneOffset) != 0) || Beam.Position.Plane != Position.PlaneEnum.MIDDLE)
            {
                double PartThickness = 0;
                Beam.GetReportProperty("PROFILE.WIDTH", ref PartThickness);
                double PlaneOffSet = Beam.Position.PlaneOffset;

                if (Beam.Position.Plane != Position.PlaneEnum.MIDDLE)
                {
                    PlaneOffSet = PlaneOffSet + (PartThickness / 2);
                    if (PlaneOffSet == 0) PlaneOffSet = PartThickness / 2;
                }

                // When the swap above flipped a channel between TOP and BELOW, RIGHT and LEFT are
                // exchanged. Both tests read the original Plane string, so at most one fires.
                if (PartType.CHANNELPROFTYPE(Beam))
                {
                    if ((Plane == "RIGHT" && Rotation == "TOP" && Beam.Position.Rotation == Position.RotationEnum.BELOW) || (Plane == "RIGHT" && Rotation == "BELOW" && Beam.Position.Rotation == TEK.Position.RotationEnum.TOP))
                    {
                        Beam.Position.Plane = Position.PlaneEnum.LEFT;
                        Beam.Modify();
                    }
                    if ((Plane == "LEFT" && Rotation == "TOP" && Beam.Position.Rotation == Position.RotationEnum.BELOW) || (Plane == "LEFT" && Rotation == "BELOW" && Beam.Position.Rotation == Position.RotationEnum.TOP))
                    {
                        Beam.Position.Plane = Position.PlaneEnum.RIGHT;
                        Beam.Modify();
                    }
                }

                // The work plane is switched to the beam's own coordinate system and Select
                // reloads the points in it. Zeroing Z there places them on the beam's local Z = 0
                // plane.
                Tekla.Structures.Model.Model model = new Model();
                TransformationPlane TP = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(new TransformationPlane(Beam.GetCoordinateSystem()));
                Beam.Select();

                Beam.StartPoint.Z = 0;
                Beam.EndPoint.Z = 0;
                Beam.Modify();

                // The earlier work plane must be restored, and the beam reselected, before the
                // plane settings are reset, so later edits use the caller's coordinates.
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(TP);
                Beam.Select();

                Beam.Position.PlaneOffset = 0;

                Beam.Position.Plane = Position.PlaneEnum.MIDDLE;
                Beam.Modify();

            }
            // Runs when the depth offset is non-zero or the depth isn't BEHIND.
            if ((Beam.Position.DepthOffset != 0) || Beam.Position.Depth != Position.DepthEnum.BEHIND)
            {
                double DepthOffSet = Beam.Position.DepthOffset;
                double PartHeight = 0;

                // For plate types PROFILE.HEIGHT is read when the local Y axis has a vertical
                // component, otherwise PROFILE.WIDTH; other profiles always use PROFILE.HEIGHT.
                if (PartType.PLATETYPE(Beam))
                {
                    if (Beam.GetCoordinateSystem().AxisY.Z != 0)
                        Beam.GetReportProperty("PROFILE.HEIGHT", ref PartHeight);
                    else
                        Beam.GetReportProperty("PROFILE.WIDTH", ref PartHeight);
                }
                else
                    Beam.GetReportProperty("PROFILE.HEIGHT", ref PartHeight);

                // With BEHIND and an offset, both ends drop by that offset in Z.
                if ((Beam.Position.Depth == Position.DepthEnum.BEHIND) & DepthOffSet != 0)
                {
                    Beam.StartPoint.Z = Beam.StartPoint.Z - DepthOffSet;
                    Beam.EndPoint.Z = Beam.EndPoint.Z - DepthOffSet;
                }

                // MIDDLE and FRONT add the offset plus half or all of the height. For FRONT,
                // offset 10, height 300 and start Z 0, the start ends at Z 310.
                if ((Beam.Position.Depth == Position.DepthEnum.MIDDLE || Beam.Position.Depth == Position.DepthEnum.FRONT))
                {
                    Beam.StartPoint.Z = Beam.StartPoint.Z + DepthOffSet;
                    Beam.EndPoint.Z = Beam.EndPoint.Z + DepthOffSet;
                    if (Beam.Position.Depth == Position.DepthEnum.MIDDLE) { Beam.StartPoint.Z = Beam.StartPoint.Z + PartHeight / 2; Beam.EndPoint.Z = Beam.EndPoint.Z + PartHeight / 2; }
                    if (Beam.Position.Depth == Position.DepthEnum.FRONT) { Beam.StartPoint.Z = Beam.StartPoint.Z + PartHeight; Beam.EndPoint.Z = Beam.EndPoint.Z + PartHeight; }
                }

                Beam.Position.Depth = Position.DepthEnum.BEHIND;
                Beam.Position.DepthOffset = 0;
                Beam.Modify();
            }
        }

        /// <summary>
        /// Sets plane and depth to MIDDLE, saving each change, then makes the start the lower end.
        /// A column from Z 3000 down to Z 0 has its ends swapped.
        /// </summary>
        public static void ColumnPartPosition(Beam Column)
        {
            if (Column.Position.Plane != Position.PlaneEnum.MIDDLE)
            {
                Column.Position.Plane = Position.PlaneEnum.MIDDLE;
                Column.Modify();
            }
            if (Column.Position.Depth != Position.DepthEnum.MIDDLE)
            {
                Column.Position.Depth = Position.DepthEnum.MIDDLE;
                Column.Modify();
            }
            if (Column.StartPoint.Z > Column.EndPoint.Z)
            {
                Point tmp = new Point(Column.EndPoint);
                Column.EndPoint = Column.StartPoint;
                Column.StartPoint = tmp;
                Column.Modify();
            }
        }

        /// <summary>
        /// Returns true at the first plate that passes every test and writes its identifier into
        /// id. Returns false without touching id when none does. CODE equal to "CONN_CODE_END2"
        /// measures from the filler's end point, any other value from its start point.
        /// </summary>
        public static bool DetBoxPlate(Beam FillerBM, Beam MainBM, Beam[] PLS, string CODE, ref int id)
        {
            foreach (Beam part in PLS)
            {
                // Since | binds tighter than &&, this reads: not null, and profile starting with
                // "PL", and rotation TOP or BELOW.
                if ((part != null) && part.Profile.ProfileString.StartsWith("PL") && (part.Position.Rotation == Position.RotationEnum.TOP) | (part.Position.Rotation == Position.RotationEnum.BELOW))
                {
                    // The plate direction is flipped toward increasing X or Y; the angle helper
                    // folds its result into 0 to 90 degrees either way.
                    Vector LVector = new Vector(part.StartPoint - part.EndPoint);
                    if (part.StartPoint.X > part.EndPoint.X | part.StartPoint.Y > part.EndPoint.Y)
                        LVector = new Vector(part.EndPoint - part.StartPoint);
                    Vector WVector = new Vector(MainBM.StartPoint - MainBM.EndPoint);
                    LVector.Normalize(); WVector.Normalize();
                    // Accepts plates within 1.5 degrees of parallel to the main beam.
                    if ((((AngleBetween2Vectors_3D(LVector, WVector)) < 1.5) | (Math.Abs(AngleBetween2Vectors_3D(LVector, WVector) - 180)) < 1.5))
                    {
                        Point SP1 = new Point(FillerBM.StartPoint);
                        Point EP1 = new Point(FillerBM.EndPoint);
                        Point SP2 = new Point(part.StartPoint);
                        Point EP2 = new Point(part.EndPoint);
                        int idob = part.Identifier.ID;
                        // A plate offset moves the plate line sideways along vnor; which way it
                        // moves depends on the order of the plate's end points.
                        if (Math.Abs(part.Position.PlaneOffset) != 0)
                        {
                            Vector vnor = new Vector(-LVector.Y, LVector.X, LVector.Z);
                            double planeoffset = part.Position.PlaneOffset;
                            if (SP2.X > EP2.X | SP2.Y > EP2.Y)
                            {
                                SP2.Y = SP2.Y + vnor.Y * planeoffset; EP2.Y = EP2.Y + vnor.Y * planeoffset;
                                SP2.X = SP2.X + vnor.X * planeoffset; EP2.X = EP2.X + vnor.X * planeoffset;
                            }
                            else
                            {
                                SP2.Y = SP2.Y - vnor.Y * planeoffset; EP2.Y = EP2.Y - vnor.Y * planeoffset;
                                SP2.X = SP2.X - vnor.X * planeoffset; EP2.X = EP2.X - vnor.X * planeoffset;
                            }
                        }
                        // The plate line in plan is y = m1 x + c1. A vertical line is marked with
                        // m1 = +infinity and leaves c1 at 0. The filler uses m2 and c2 the same
                        // way.
                        double m1 = 0, c1 = 0;
                        if ((SP2.X - EP2.X) != 0)
                        {
                            m1 = (SP2.Y - EP2.Y) / (SP2.X - EP2.X);
                            c1 = SP2.Y - SP2.X * m1;
                        }
                        else m1 = double.PositiveInfinity;
                        double m2 = 0, c2 = 0;
                        if ((SP1.X - EP1.X) != 0)
                        {
                            m2 = (SP1.Y - EP1.Y) / (SP1.X - EP1.X);
                            c2 = SP1.Y - SP1.X * m2;
                        }
                        else m2 = double.PositiveInfinity;
                        double yinter = 0, xinter = 0;
                        Point RefPoint = new Point(FillerBM.StartPoint);
                        if (CODE == "CONN_CODE_END2")
                        {
                            RefPoint = new Point(FillerBM.EndPoint);
                        }
                        // Filler horizontal and plate vertical, or the reverse: the crossing is
                        // read directly, x from the vertical line and y from the horizontal one.
                        if ((m2 == 0 && m1 == double.PositiveInfinity) || (m2 == double.PositiveInfinity && m1 == 0))
                        {
                            if (m2 == 0 && m1 == double.PositiveInfinity)
                            {
                                yinter = RefPoint.Y;
                                xinter = SP2.X;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    // Type1 is used when the plate is vertical, because it checks
                                    // the plate's Y span; its X span is zero there.
                                    if (Type1(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                            if (m2 == double.PositiveInfinity && m1 == 0)
                            {
                                yinter = SP2.Y;
                                xinter = RefPoint.X;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    if (Type2(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                        }
                        // Sloped filler with a vertical or horizontal plate: the crossing lies on
                        // the filler line at the plate's fixed X or Y.
                        if ((m2 != 0 && m2 != double.PositiveInfinity) && (m1 == 0) || (m2 != 0 && m2 != double.PositiveInfinity) && (m1 == double.PositiveInfinity))
                        {
                            if (m1 == double.PositiveInfinity)
                            {
                                yinter = SP2.X * m2 + c2;
                                xinter = (yinter - c2) / m2; ;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    if (Type1(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                            if (m1 == 0)
                            {
                                xinter = (SP2.Y - c2) / m2;
                                yinter = xinter * m2 + c2;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    if (Type2(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                        }
                        // Horizontal or vertical filler with a sloped plate: the crossing lies on
                        // the plate line at the filler's fixed Y or X.
                        if ((m2 == 0 && m1 != 0 && m1 != double.PositiveInfinity) || ((m2 == double.PositiveInfinity && m1 != 0 && m1 != double.PositiveInfinity)))
                        {
                            if (m2 == 0)
                            {
                                xinter = (SP1.Y - c1) / m1;
                                yinter = xinter * m1 + c1;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    if (Type1(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                            if (m2 == double.PositiveInfinity)
                            {
                                yinter = SP1.X * m1 + c1;
                                xinter = (yinter - c1) / m1;
                                if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                                {
                                    if (Type2(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                        return true;
                                }
                            }
                        }
                        // Both lines sloped. With m1 1, c1 0, m2 -1 and c2 100, x = (0 - 100) /
                        // (-1 - 1) = 50 and y = 50.
                        if ((m2 != 0 && m2 != double.PositiveInfinity && m1 != 0 && m1 != double.PositiveInfinity))
                        {
                            xinter = (c1 - c2) / (m2 - m1);
                            yinter = xinter * m2 + c2;
                            if (refptdist(MainBM, xinter, yinter, RefPoint.X, RefPoint.Y))
                            {
                                if (Type2(xinter, yinter, SP1, EP1, SP2, EP2, ref id, idob))
                                    return true;
                            }
                        }
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Returns true when the plan distance d between the two points satisfies 0 &lt; d &lt;
        /// width, because |d - w/2| &lt; w/2 holds only inside that open range. With width 200, d
        /// 150 passes, while d 0 or d 200 fails.
        /// </summary>
        public static bool refptdist(Part MainBM, double ptx, double pty, double ptx1, double pty1)
        {
            double dist1 = Math.Abs(ptx - ptx1);
            double dist2 = Math.Abs(pty - pty1);
            double dist = Math.Sqrt(dist1 * dist1 + dist2 * dist2);
            double partwidth = PartProfileParam.PartWidth(MainBM);
            if ((Math.Abs(dist - (partwidth / 2))) < (partwidth / 2))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// True only when x lies strictly inside the filler's X span and y strictly inside the
        /// plate's Y span; a crossing exactly at an end point fails. id is written only on success.
        /// </summary>
        public static bool Type1(double xinter, double yinter, Point SP1, Point EP1, Point SP2, Point EP2, ref int id, int idob)
        {
            bool first = ((xinter > SP1.X & xinter < EP1.X) | (xinter < SP1.X & xinter > EP1.X));
            bool second = ((yinter > SP2.Y & yinter < EP2.Y) | (yinter < SP2.Y & yinter > EP2.Y));
            if (first & second)
            {
                id = idob;
                return true;
            }
            return false;
        }
        /// <summary>
        /// The mirror of Type1: x strictly inside the plate's X span and y strictly inside the
        /// filler's Y span.
        /// </summary>
        public static bool Type2(double xinter, double yinter, Point SP1, Point EP1, Point SP2, Point EP2, ref int id, int idob)
        {
            bool first = ((xinter > SP2.X & xinter < EP2.X) | (xinter < SP2.X & xinter > EP2.X));
            bool second = ((yinter > SP1.Y & yinter < EP1.Y) | (yinter < SP1.Y & yinter > EP1.Y));
            if (first & second)
            {
                id = idob;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the acute angle in degrees between the lines of the two vectors, so 135 becomes
        /// 45. A NaN result, for instance from a zero-length vector, becomes 180 and then folds to
        /// 0. Values within 0.1 of 90 are set to exactly 90.
        /// </summary>
        public static double AngleBetween2Vectors_3D(Vector u1, Vector u2)
        {
            u1.Normalize();
            u2.Normalize();

            double mod1 = Math.Sqrt((u1.X * u1.X) + (u1.Y * u1.Y) + (u1.Z * u1.Z));
            double mod2 = Math.Sqrt((u2.X * u2.X) + (u2.Y * u2.Y) + (u2.Z * u2.Z));
            double costheta = (((u1.X * u2.X) + (u1.Y * u2.Y) + (u1.Z * u2.Z)) / (mod1 * mod2));
            double theta = double.IsNaN((Math.Acos(costheta) * 180 / Math.PI)) ? 180 : (Math.Acos(costheta) * 180 / Math.PI);

            if (theta > 90 & theta <= 180)
            {
                theta = 180 - theta;
            }

            if (Math.Abs(theta - 90) < 0.1)
            {
                theta = 90;
            }
            return theta;
        }

        /// <summary>
        /// Same folding and snapping as the 3D version, but it ignores Z and divides by the plan
        /// lengths instead of normalizing the vectors.
        /// </summary>
        public static double AngleBetween2Vectors_2D(Vector u1, Vector u2)
        {

            double mod1 = Math.Sqrt((u1.X * u1.X) + (u1.Y * u1.Y));
            double mod2 = Math.Sqrt((u2.X * u2.X) + (u2.Y * u2.Y));
            double costheta = ((u1.X * u2.X + u1.Y * u2.Y) / (mod1 * mod2));
            double theta = double.IsNaN((Math.Acos(costheta) * 180 / Math.PI)) ? 180 : (Math.Acos(costheta) * 180 / Math.PI);

            if (theta > 90 & theta <= 180)
            {
                theta = 180 - theta;
            }

            if (Math.Abs(theta - 90) < 0.1)
            {
                theta = 90;
            }
            return theta;
        }
    }
}
