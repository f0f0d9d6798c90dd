/*
 * Reads the unit and decimal settings of the connected Tekla Structures session and turns them
 * into a scale factor per quantity, which are then used to convert raw model values for display.
 * InitializeFormats fills the shared static cFormats table, one entry per UnitType. Format later
 * looks up an entry to scale and round a value. Format also works before or without
 * initialisation, falling back to plain rounding when a quantity has no entry.
 */
using System;
using System.Collections.Generic;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model;

namespace InspectVelnoto
{
    public static class UnitFormater
    {
        /// <summary>
        /// Quantities that get their own entry in cFormats; Unitless always uses factor 1.0 and an
        /// empty label.
        /// </summary>
        public enum UnitType
        {
            Unitless,
            Length,
            Angle,
            Force,
            Moment
        }

        /// <summary>
        /// Display settings for one quantity: dFactor multiplies a value in the model's base unit
        /// to reach the unit named by sUnitString. Judging by which code gets 1.0, the base units
        /// are millimetres, newtons, newton-metres and radians.
        /// </summary>
        public struct FormatParams
        {
            public int iDecimals;
            public double dFactor;
            public string sUnitString;

            public FormatParams(int decimals, double factor, string unitLabel)
            {
                iDecimals = decimals;
                dFactor = factor;
                sUnitString = unitLabel;
            }
        }

        /// <summary>
        /// Shared, process-wide table filled by InitializeFormats and read by Format; it stays
        /// empty when no model is connected.
        /// </summary>
        public static Dictionary<UnitType, FormatParams> cFormats = new Dictionary<UnitType, FormatParams>();

        /// <summary>
        /// Call this only once per process: each quantity is added with Dictionary.Add, so a second
        /// call after a successful first one throws on the duplicate key.
        /// </summary>
        public static void InitializeFormats()
        {
            // Without a live connection nothing is added, and Format then falls back to rounding
            // unscaled values.
            if (!new Tekla.Structures.Model.Model().GetConnectionStatus()) { return; }

            // Unitless

            Int32 iDecimals = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_FACTOR", ref iDecimals);
            FormatParams f = new FormatParams
                (
                    iDecimals,
                    1.0,
                    ""
                );
            cFormats.Add(UnitType.Unitless, f);

            // Angle

            iDecimals = 0;
            Int32 iUnit = 0;
            double dFactor = 1.0;
            String sUnit = "";

            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_ANGLE", ref iDecimals);
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_ANGLE", ref iUnit);
            // Codes not listed in a switch keep factor 1.0 and an empty label, so the value passes
            // through unscaled; the same holds for length, force and moment below.
            switch (iUnit)
            {
                case 500: dFactor = 180.0 / Math.PI; sUnit = "deg"; break;
                case 501: dFactor = 1.0; sUnit = "rad"; break;
            }

            f = new FormatParams
                (
                    iDecimals,
                    dFactor,
                    sUnit
                );
            cFormats.Add(UnitType.Angle, f);

            // Length 

            iDecimals = 0;
            iUnit = 0;
            dFactor = 1.0;
            sUnit = "";
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_LENGTH", ref iDecimals);
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_LENGTH", ref iUnit);
            // Factors convert from millimetres: code 1004 turns 3048 mm into 3048 × 1/304.8 = 10
            // ft. Codes 1003 and 1005 both map to inches.
            switch (iUnit)
            {
                case 1000: dFactor = 1.0; sUnit = "mm"; break;
                case 1001: dFactor = 0.1; sUnit = "cm"; break;
                case 1002: dFactor = 0.001; sUnit = "m"; break;
                case 1003: dFactor = 1.0 / 25.4; sUnit = "in"; break;
                case 1004: dFactor = 1.0 / 304.8; sUnit = "ft"; break;
                case 1005: dFactor = 1.0 / 25.4; sUnit = "in"; break;
            }

            f = new FormatParams
                (
                    iDecimals,
                    dFactor,
                    sUnit
                );
            cFormats.Add(UnitType.Length, f);

            // Force 

            iDecimals = 0;
            iUnit = 0;
            dFactor = 1.0;
            sUnit = "";
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_FORCE", ref iDecimals);
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_FORCE", ref iUnit);
            // Factors convert from newtons: code 10004 turns 2500 N into 2.5 kN, and code 10005
            // turns 10 N into about 2.248 lbf.
            switch (iUnit)
            {
                case 10000: dFactor = 0.1019716213; sUnit = "kg"; break;
                case 10001: dFactor = 0.0001019716; sUnit = "t"; break;
                case 10002: dFactor = 1.0; sUnit = "N"; break;
                case 10003: dFactor = 1.0 / 10.0; sUnit = "daN"; break;
                case 10004: dFactor = 1.0 / 1000.0; sUnit = "kN"; break;
                case 10005: dFactor = 0.2248089431; sUnit = "lbf"; break;
                case 10006: dFactor = 0.0002248089432; sUnit = "kip"; break;
            }

            f = new FormatParams
                (
                    iDecimals,
                    dFactor,
                    sUnit
                );
            cFormats.Add(UnitType.Force, f);

            // Moment 

            iDecimals = 0;
            iUnit = 0;
            dFactor = 1.0;
            sUnit = "";
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_MOMENT", ref iDecimals);
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_MOMENT", ref iUnit);
            // Factors convert from newton-metres: code 20006 turns 100 Nm into about 73.76 lbf-ft,
            // and code 20004 turns 5000 Nm into 5 kNm.
            switch (iUnit)
            {
                case 20000: dFactor = 0.1019716213; sUnit = "kgm"; break;
                case 20001: dFactor = 0.0001019716; sUnit = "Tm"; break;
                case 20002: dFactor = 1.0; sUnit = "Nm"; break;
                case 20003: dFactor = 1.0 / 10.0; sUnit = "daNm"; break;
                case 20004: dFactor = 1.0 / 1000.0; sUnit = "kNm"; break;
                case 20005: dFactor = 8.8507323984; sUnit = "lbf-in"; break;
                case 20006: dFactor = 0.7375610332; sUnit = "lbf-ft"; break;
                case 20007: dFactor = 0.008850745456647; sUnit = "kip-in"; break;
                case 20008: dFactor = 0.00073756212117; sUnit = "kip-ft"; break;
            }

            f = new FormatParams
                (
                    iDecimals,
                    dFactor,
                    sUnit
                );
            cFormats.Add(UnitType.Moment, f);
        }

        /// <summary>
        /// Returns the value scaled into the configured display unit and rounded to two decimals;
        /// the stored iDecimals is not used here. Returns null only when noNegative is set and the
        /// value is below zero; zero itself passes.
        /// </summary>
        public static double? Format(double value, UnitType unitType, bool showUnits = false, bool noNegative = false)
        {
            if (noNegative && value < 0)
            {
                return null;
            }

            if (!cFormats.ContainsKey(unitType))
            {
                // Reached when the quantity has no entry, either because there was no connection
                // or because InitializeFormats has not run yet, so the raw value is only rounded.
                return Math.Round(value, 2);
            }

            FormatParams format = cFormats[unitType];

            // Example: 1234.567 mm with the metre format gives 1234.567 × 0.001 = 1.234567, which
            // rounds to 1.23.
            return Math.Round(value * format.dFactor, 2);
        }
    }
}
