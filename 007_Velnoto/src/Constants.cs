using System;

namespace Velnoto
{
    class Constants
    {
        /// <summary>
        /// Used when cutting plates to leave a very small amount of material out so that the assembly can perform a boolean operation on a copied clone.
        /// </summary>
        public const double CUT_PARTS_EXTRA = 1;

        /// <summary>
        /// Used by all of Velnoto's components that need a round value.
        /// </summary>
        public static double ROUND_VALUE = (1 / 16.0) * 25.4;

        public static double USER_CORNER_RADIUS = 10;

        /// <summary>
        /// Tolerance to fit matching plate sides that have different widths.
        /// </summary>
        public static double PLATE_OFFSET_TOLERANCE = 0.75;

        /// <summary>
        /// Used by Velnoto's assemblies/components to create tack welds so the model can be visually checked.
        /// </summary>
        public static double TACK_WELD_SIZE =  6.35;

        /// <summary>
        /// Used by Velnoto's assemblies to check beams that are drawn with a skewed angle.
        /// </summary>
        public static double BEAMS_SKEWED_ANGLE_TOLERANCE = 0.0017453292519943296;

        /// <summary>
        /// Used by Velnoto's assemblies to check beams that are drawn with a skewed angle.
        /// </summary>
        public static double BEAMS_SLOPED_ANGLE_TOLERANCE = 0.0017453292519943296;

        /// <summary>
        /// Used by Velnoto's assemblies to check beams that are drawn with a skewed angle.
        /// </summary>
        public static double SIN_BEAMS_SLOPED_ANGLE_TOLERANCE = Math.Sin(BEAMS_SLOPED_ANGLE_TOLERANCE);

        /// <summary>
        /// Used by Velnoto's assemblies to check beams that are drawn with a skewed angle.
        /// </summary>
        public static double COS_ONE_DEGREE = Math.Cos(1.0 * Math.PI / 180.0);

        public static double CHAMFER_RADIUS = 12.7; // 1/2 inch in mm

        public class STIFFENERS
        {
            public static double FITTING_TOLERANCE = (1 / 16.0) * 25.4; // mm
        }
        public class SHEAR_PLATES
        {
            public static double FITTING_TOLERANCE = (1 / 16.0) * 25.4; // mm
            public static double MAXIMUM_SKEW_ANGLE = 1.0471975511965976; // Angle from vertical that we won't trim, 60 degrees
            public static double CORNER_RADIUS = 3/8.0*25.4;
            public static double PLATE_ROUND_VALUE = 1/8.0*25.4;
        }
        public class ANGLES
        {
            public static double MAXIMUM_SKEW_ANGLE = 1.0 * Math.PI / 180.0;
            public static double MAIN_OFFSET_TOLERANCE = 0.0 * 25.4;
        }
        public class PLATE_WASHERS
        {
            public static double HOLE_TOLERANCE = (1 / 16.0) * 25.4;
        }
        /// <summary>
        /// Display factors only. Forces and moments are kept in N and Nm and are scaled when
        /// formatted.
        /// </summary>
        public static double dForceFactor = 1;
        public static string sForceUnits = "N";
        public static double dMomentFactor = 1;
        public static string sMomentUnits = "Nm";

        public static string ShowForce(double force)
        {
            // Prints two decimals, then the unit label. In metric, ShowForce(1234.567) gives
            // "1234.57 N".
            return string.Format("{0:F2} {1:F2}", force * dForceFactor, sForceUnits);
        }
        public static string ShowMoment(double moment)
        {
            return string.Format("{0:F2} {1:F2}", moment * dMomentFactor, sMomentUnits);
        }
        /// <summary>
        /// Resets every unit-dependent value except USER_CORNER_RADIUS and COS_ONE_DEGREE. Set
        /// USER_CORNER_RADIUS first, because its value is copied here and later changes do not
        /// reach the copies. Until this runs, the declared defaults apply.
        /// </summary>
        public static void Initialize(bool imperial)
        {
            if (imperial)
            {
                ROUND_VALUE = (1 / 16.0) * 25.4;
                PLATE_OFFSET_TOLERANCE = 0.75;
                TACK_WELD_SIZE = 0.25 * 25.4;
                BEAMS_SKEWED_ANGLE_TOLERANCE = 0.0017453292519943296;
                BEAMS_SLOPED_ANGLE_TOLERANCE = 0.0017453292519943296;
                // Must be recomputed whenever the sloped tolerance changes; the field initializer
                // computes it only once.
                SIN_BEAMS_SLOPED_ANGLE_TOLERANCE = Math.Sin(BEAMS_SLOPED_ANGLE_TOLERANCE);
                // Copies the current USER_CORNER_RADIUS, so the chamfer follows the user's setting
                // instead of the 12.7 mm default.
                CHAMFER_RADIUS = USER_CORNER_RADIUS;
                STIFFENERS.FITTING_TOLERANCE = (1 / 16.0) * 25.4;
                SHEAR_PLATES.FITTING_TOLERANCE = (1 / 16.0) * 25.4;
                SHEAR_PLATES.MAXIMUM_SKEW_ANGLE = 1.0471975511965976; // 60 degrees
                SHEAR_PLATES.CORNER_RADIUS = USER_CORNER_RADIUS;
                // Replaces the 1/8 in default with 1/4 in (6.35 mm).
                SHEAR_PLATES.PLATE_ROUND_VALUE = 0.25 * 25.4;
                ANGLES.MAXIMUM_SKEW_ANGLE = 0.01745329251994329576922222222223;
                ANGLES.MAIN_OFFSET_TOLERANCE = 0.0;
                PLATE_WASHERS.HOLE_TOLERANCE = (1 / 16.0) * 25.4;
                // Converts newtons to kips for display, so 1000 N shows as 0.22 kips.
                dForceFactor = 0.00022480894309971;
                sForceUnits = "kips";
                // Converts Nm to kip-ft, so 1000 Nm shows as 0.74 kip-ft.
                dMomentFactor = 0.00073756233595801;
                sMomentUnits = "kip-ft";
            }
            else
            {
                // Metric values are round millimetre numbers, not converted inch fractions.
                ROUND_VALUE = 1.0;
                PLATE_OFFSET_TOLERANCE = 0.75;
                TACK_WELD_SIZE = 5.0;
                BEAMS_SKEWED_ANGLE_TOLERANCE = 0.0017453292519943296;
                BEAMS_SLOPED_ANGLE_TOLERANCE = 0.0017453292519943296;
                SIN_BEAMS_SLOPED_ANGLE_TOLERANCE = Math.Sin(BEAMS_SLOPED_ANGLE_TOLERANCE);
                CHAMFER_RADIUS = USER_CORNER_RADIUS;
                STIFFENERS.FITTING_TOLERANCE = 2;
                SHEAR_PLATES.FITTING_TOLERANCE = 2;
                SHEAR_PLATES.MAXIMUM_SKEW_ANGLE = 1.0471975511965976; // 60 degrees
                SHEAR_PLATES.CORNER_RADIUS = USER_CORNER_RADIUS;
                SHEAR_PLATES.PLATE_ROUND_VALUE = 3.0;
                ANGLES.MAXIMUM_SKEW_ANGLE = 0.01745329251994329576922222222223;
                ANGLES.MAIN_OFFSET_TOLERANCE = 0.0;
                PLATE_WASHERS.HOLE_TOLERANCE = 3;
                dForceFactor = 1;
                sForceUnits = "N";
                dMomentFactor = 1;
                sMomentUnits = "Nm";
            }
        }
    }
}
