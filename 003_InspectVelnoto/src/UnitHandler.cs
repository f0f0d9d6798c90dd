/*
 * Works out a tolerance in the model's base units for length, force and moment, each equal to just
 * over half of one displayed step under the session's unit and decimal settings.
 * InitializeRoundValues computes all three into shared static fields and marks them done.
 * SetUninitialized clears that flag so that the next call re-reads the settings. Until a
 * successful call the fields hold 0.
 */
using System.Security.Cryptography.X509Certificates;
using Tekla.Structures.Model;

namespace InspectVelnoto
{
    public static class UnitHandler
    {
        /// <summary>
        /// Each value is in base units (millimetres, newtons, newton-metres) and is meaningful only
        /// once initialized is true.
        /// </summary>
        public static double dLengthRound;
        public static double dForceRound;
        public static double dMomentRound;

        public static bool initialized = false;

        public static void SetUninitialized()
        {
            initialized = false;
        }

        public static void InitializeRoundValues(Model model)
        {
            // Later calls reuse the stored values until SetUninitialized is called.
            if (initialized) { return; }
            // Returning before setting initialized lets a later call retry once a model is
            // connected.
            if (!model.GetConnectionStatus()) { return; }

            int iDecimals = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_LENGTH", ref iDecimals);
            // Half of one step in the last displayed digit plus a small margin: 2 decimals gives
            // 0.50001 × 0.01 = 0.0050001 display units.
            double dBaseValue = 0.50001 * System.Math.Pow(10, -iDecimals);
            int iUnit = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_LENGTH", ref iUnit);
            // Each case multiplies by base units per display unit: with metres (1002) and 2
            // decimals, 1000 × 0.0050001 = 5.0001 mm.
            switch (iUnit)
            {
                case 1000: { dLengthRound = dBaseValue; break; }
                case 1001: { dLengthRound = 10 * dBaseValue; break; }
                case 1002: { dLengthRound = 1000*dBaseValue; break; }
                case 1003: { dLengthRound = 25.4 * dBaseValue; break; }
                case 1004: { dLengthRound = 304.8 * dBaseValue; break; }
                case 1005: { dLengthRound = 25.4 * dBaseValue; break; }
                // An unknown length code gives a fixed 0.5 mm regardless of the decimal setting,
                // whereas force and moment fall back to the unscaled base value.
                default: { dLengthRound = 0.5;  break; }
            }

            iDecimals = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_FORCE", ref iDecimals);
            dBaseValue = 0.50001 * System.Math.Pow(10, -iDecimals);
            iUnit = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_FORCE", ref iUnit);
            // With kilonewtons (10004) and 1 decimal: 0.050001 × 1000 = 50.001 N.
            switch (iUnit)
            {
                case 10000: { dForceRound = 9.80665 * dBaseValue; break; }
                case 10001: { dForceRound = 9806.65 * dBaseValue; break; }
                case 10002: { dForceRound = dBaseValue; break; }
                case 10003: { dForceRound = 10 * dBaseValue; break; }
                case 10004: { dForceRound = 1000 * dBaseValue; break; }
                case 10005: { dForceRound = 4.4482216153 * dBaseValue; break; }
                case 10006: { dForceRound = 4448.2216153 * dBaseValue; break; }
                default: { dForceRound = dBaseValue; break; }
            }

            iDecimals = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNITDECIMALS_INPUT_MOMENT", ref iDecimals);
            dBaseValue = 0.50001 * System.Math.Pow(10, -iDecimals);
            iUnit = 0;
            Tekla.Structures.TeklaStructuresSettings.GetAdvancedOption("XS_UNIT_INPUT_MOMENT", ref iUnit);
            // Multipliers are newton-metres per display unit; with lbf-ft (20006) and 0 decimals,
            // 0.50001 × 1.355818 ≈ 0.678 Nm.
            switch (iUnit)
            {
                case 20000: { dMomentRound = 9.80665 * dBaseValue; break; }
                case 20001: { dMomentRound = 9806.65 * dBaseValue; break; }
                case 20002: { dMomentRound = dBaseValue; break; }
                case 20003: { dMomentRound = 10 * dBaseValue; break; }
                case 20004: { dMomentRound = 1000 * dBaseValue; break; }
                case 20005: { dMomentRound = 0.1129848333 * dBaseValue; break; }
                case 20006: { dMomentRound = 1.355818 * dBaseValue; break; }
                case 20007: { dMomentRound = 112.9848333 * dBaseValue; break; }
                case 20008: { dMomentRound = 1355.818 * dBaseValue; break; }
                default: { dMomentRound = dBaseValue; break; }
            }

            // Set only after all three fields are written, so a partial run never counts as done.
            initialized = true;
        }
    }
}
