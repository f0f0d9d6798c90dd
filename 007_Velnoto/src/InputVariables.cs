/*
 * Reads connection settings from a JSON session into public fields: material names, plate and
 * angle numbering, where the phase number is placed, and the fitting gap. Most material names are
 * matched to the Tekla material catalog through GetMaterialName. The constructor turns the
 * numbering settings into composite format strings once. The four Get methods then fill in a phase
 * number to produce prefixes and start numbers for plates and angles.
 */
using System.Data;
using System.Text;
using System.Linq;
using System.Globalization;
using System;
using Velnoto.json;
using Tekla.Structures.Catalogs;
using Tekla.Structures.Model;

namespace Velnoto
{
    public class InputVariables
    {
        /// <summary>
        /// Material names for each plate and angle type; most are passed through GetMaterialName in
        /// the constructor, while the doubler, moment doubler, stabilizer and moment stiffener
        /// values are kept exactly as read from the session.
        /// </summary>
        public string sAngleMat;
        public string sShearPlateMat;
        public string sMomentPlateMat;
        public string sDoublerMat;
        public string sMomentDoublerMat;
        public string sStabilizerMat;
        public string sMomentStiffenerMat;
        public string sDeckSupportMat;
        public string sVBGussetMat;
        public string sEndPlateMat;
        public string sShimPlateMat;
        public string wf_vb_filler_plate_material_cf;
        public string wf_vb_filler_plate_material_cw;

        /// <summary>
        /// Raw prefix and start-number text from the session; a start number that does not parse as
        /// an integer is replaced with "1".
        /// </summary>
        public string PlatePrefix;
        public string LPrefix;
        public string PlateStartNum;
        public string LStartNo;

        public int iPlateStartNum;
        public int iLStartNo;
        public string sPhaseNumLocation;

        /// <summary>
        /// Composite format strings built in the constructor, with {0} marking where the phase
        /// number goes; they stay null unless phase_num_location holds one of the four recognised
        /// values.
        /// </summary>
        public string sPartPrefixTemplate;
        public string sPartStartNumberTemplate;
        public string sAnglePrefixTemplate;
        public string sAngleStartNumberTemplate;

        public double dFittingGap;
        public string stiffenersPposition;

        public InputVariables(JsonNamedValue session)
        {
            stiffenersPposition = session.GetString("stiffeners_at_spandrel_position", "");

            sAngleMat = session.GetString("angle_material", "");            
            sAngleMat = GetMaterialName(sAngleMat);
            
            sShearPlateMat = session.GetString("shear_plate_material", "");            
            sShearPlateMat = GetMaterialName(sShearPlateMat);

            sMomentPlateMat = session.GetString("moment_plate_material", "");            
            sMomentPlateMat = GetMaterialName(sMomentPlateMat);

            sDoublerMat = session.GetString("doubler_material", "");
            sMomentDoublerMat = session.GetString("moment_doubler_material", "");
            sStabilizerMat = session.GetString("stabilizer_material", "");
            sMomentStiffenerMat = session.GetString("moment_stiffener_material", "");            

            sDeckSupportMat = session.GetString("deck_support_material", "");            
            sDeckSupportMat = GetMaterialName(sDeckSupportMat);

            sVBGussetMat = session.GetString("vb_gusset_material", "");            
            sVBGussetMat = GetMaterialName(sVBGussetMat);

            sEndPlateMat = session.GetString("end_plate_material", "");            
            sEndPlateMat = GetMaterialName(sEndPlateMat);

            sShimPlateMat = session.GetString("shim_plate_material", "");
            sShimPlateMat = GetMaterialName(sShimPlateMat);


            wf_vb_filler_plate_material_cf = session.GetString("wf_vb_filler_plate_material_cf", "");
            wf_vb_filler_plate_material_cf = GetMaterialName(wf_vb_filler_plate_material_cf);

            wf_vb_filler_plate_material_cw = session.GetString("wf_vb_filler_plate_material_cw", "");
            wf_vb_filler_plate_material_cw = GetMaterialName(wf_vb_filler_plate_material_cw);


            LPrefix = session.GetString("angles_prefix", "");
            LStartNo = session.GetString("angles_start_num", "");
            iLStartNo = 1;
            // int.TryParse sets iLStartNo to 0 when parsing fails, so both the number and its text
            // are reset to 1; the text matters because the templates below are built from it.
            if (int.TryParse(LStartNo, out iLStartNo) == false)
            {
                LStartNo = "1";
                iLStartNo = 1;
            }

            sPhaseNumLocation = session.GetString("phase_num_location", "");
            PlatePrefix = session.GetString("plate_prefix", "");

            PlateStartNum = session.GetString("plate_start_num", "");
            iPlateStartNum = 1;
            if (int.TryParse(PlateStartNum, out iPlateStartNum) == false)
            {
                PlateStartNum = "1";
                iPlateStartNum = 1;
            }

            // Falls back to the stiffener fitting tolerance constant when the session has no
            // fitting_gap.
            dFittingGap = session.GetDouble("fitting_gap", Constants.STIFFENERS.FITTING_TOLERANCE);

            // Example with plate prefix "P", start number "100" and phase 3: Before prefix gives
            // "3P" and 100, After prefix gives "P3" and 100, Before start number gives "P" and
            // 3100, and Not included gives "P" and 100.
            if (sPhaseNumLocation == "Before prefix")
            {
                sPartPrefixTemplate = "{0}" + PlatePrefix;
                sPartStartNumberTemplate = PlateStartNum.ToString(CultureInfo.InvariantCulture);

                sAnglePrefixTemplate = "{0}" + LPrefix;
                sAngleStartNumberTemplate = LStartNo.ToString(CultureInfo.InvariantCulture);
            }
            else if (sPhaseNumLocation == "After prefix")
            {
                sPartPrefixTemplate = PlatePrefix + "{0}";
                sPartStartNumberTemplate = PlateStartNum.ToString(CultureInfo.InvariantCulture);

                sAnglePrefixTemplate = LPrefix + "{0}";
                sAngleStartNumberTemplate = LStartNo.ToString(CultureInfo.InvariantCulture);
            }
            else if (sPhaseNumLocation == "Before start number")
            {
                sPartPrefixTemplate = PlatePrefix;
                sPartStartNumberTemplate = "{0}" + PlateStartNum;

                sAnglePrefixTemplate = LPrefix;
                sAngleStartNumberTemplate = "{0}" + LStartNo;
            }
            else if (sPhaseNumLocation == "Not included")
            {
                sPartPrefixTemplate = PlatePrefix;
                sPartStartNumberTemplate = PlateStartNum.ToString(CultureInfo.InvariantCulture);

                sAnglePrefixTemplate = LPrefix;
                sAngleStartNumberTemplate = LStartNo.ToString(CultureInfo.InvariantCulture);
            }
        }

        public string GetPartPrefix(int phase_num)
        {
            return String.Format(CultureInfo.InvariantCulture, sPartPrefixTemplate, phase_num);
        }

        /// <summary>
        /// Substitutes the phase number into the start-number template and parses the result,
        /// returning 0 for text that does not parse. Only the Before start number placement makes
        /// the phase change the value: phase 12 with start "1" gives 121.
        /// </summary>
        public int GetPartStartNumber(int phase_num)
        {
            string sStartNum = String.Format(CultureInfo.InvariantCulture, sPartStartNumberTemplate, phase_num);
            int iStartNum = 0; 
            int.TryParse(sStartNum, NumberStyles.Any, CultureInfo.InvariantCulture, out iStartNum);
            return iStartNum;
        }

        
        public string GetAnglePrefix(int phase_num)
        {
            return String.Format(CultureInfo.InvariantCulture, sAnglePrefixTemplate, phase_num);
        }

        public int GetAngleStartNumber(int phase_num)
        {
            string sAngleStartNum = String.Format(CultureInfo.InvariantCulture, sAngleStartNumberTemplate, phase_num);
            int iAngleStartNum = 0;
            int.TryParse(sAngleStartNum, NumberStyles.Any, CultureInfo.InvariantCulture, out iAngleStartNum);
            return iAngleStartNum;
        }

        /// <summary>
        /// Tries up to four spellings against the material catalog in order and returns the first
        /// one MaterialItem.Select finds: unchanged, "GR." removed, "GR." as "GR", and "GR." as "Gr
        /// ". For "A572 GR.50" these are "A572 GR.50", "A572 50", "A572 GR50" and "A572 Gr 50". If
        /// none is found, or the name has no "GR.", the input is returned unchanged.
        /// </summary>
        static public string GetMaterialName(string velnotoMat)
        {
            //Chop off GR. if it's there first to give tekla a better chance at it. not all the material names have full steel grades 
            if (velnotoMat.Contains("GR."))
            {

                MaterialItem materialItem = new MaterialItem();
                if (materialItem.Select(velnotoMat))
                {

                    return velnotoMat;

                }
                else if (materialItem.Select(velnotoMat.Replace("GR.", "")))
                {
                    return velnotoMat.Replace("GR.", "");
                }
                else if (materialItem.Select(velnotoMat.Replace("GR.", "GR")))
                {
                    return velnotoMat.Replace("GR.", "GR");
                }
                else if (materialItem.Select(velnotoMat.Replace("GR.", "Gr ")))
                {
                    return velnotoMat.Replace("GR.", "Gr ");
                }
                else {
                    return velnotoMat;
                }
            }
            else
            {
                return velnotoMat;
            }

                
        }
    }
}
