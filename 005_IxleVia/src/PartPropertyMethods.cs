using System;
using System.Linq;
using Tekla.Structures.Model;


namespace IxleVia
{
    public class PartProfileParam : TSModelOperations
    {
        /// <summary>
        ///  Calculates the plastic moment of based on the section modulus * the grade yield
        /// </summary>
        /// <param name="BeamPart"></param>
        /// <param name="om"></param>
        /// <returns></returns>
        public static double PLASTIC_MOMENT(Part BeamPart, double om)
        {
            double plasticMoment = 0;
            double Fy = 0;

            //initialize the model strings
            string Mat = BeamPart.Material.MaterialString;

            if (Mat == "A36")
            {
                Fy = 36;
            }
            if (Mat == "A500-GR.B")
            {
                Fy = 42;
            }
            if (Mat == "A572-50" | Mat == "A992" | Mat == "A992-50" | Mat == "A992-GR50")
            {
                Fy = 50;
            }
            plasticMoment = PLASTIC_MODULUS(BeamPart);
            //Zx * Fy / 12 converts from kip-in to kip-ft
            return (om * Fy * plasticMoment / 12);
        }

        /// <summary>
        /// Calculates the PLASTIC MODULUS X based off the profile, requires that the profile starts with W
        /// </summary>
        /// <param name="BeamPart"></param>
        /// <returns></returns>
        public static double PLASTIC_MODULUS(Part BeamPart)
        {
            double PLASTIC_MODULUS_X = 0;
            BeamPart.GetReportProperty("PROFILE.PLASTIC_MODULUS_X", ref PLASTIC_MODULUS_X);
            if (BeamPart.Profile.ProfileString.StartsWith("W") & PLASTIC_MODULUS_X == 0)
            {
                //Horizontal Plastic Section Modulus Calc
                double depth = PartDepth(BeamPart);
                double width = PartWidth(BeamPart);
                double WebThick = PartWebThickness(BeamPart);
                double FlangeThick = PartFlangeThickness(BeamPart);
                WebThick -= 0.0625*25.4; //approx 1/16 Allowance for rounded Start K-Dimension in mm
                double WebHeight = depth - 2 * FlangeThick;
                //Zx = b * tf * (d-tf) + (d-2 * tf) ^ 2 * tw / 4
                PLASTIC_MODULUS_X = width  * FlangeThick * (depth - FlangeThick) + WebHeight* WebHeight * WebThick * 0.25;
            }
            return PLASTIC_MODULUS_X / Math.Pow(25.4, 3);
        }
        #region"Property Return Methods"

        public static double PartDepth(Part BeamPart)
        {
            double functionReturnValue = 0;
            if (BeamPart != null)
            {
                //Initialize the report property
                BeamPart.GetReportProperty("PROFILE.HEIGHT", ref functionReturnValue);
            }
            return functionReturnValue;
        }

        public static double PartWidth(Part BeamPart)
        {
            double functionReturnValue = 0;
            if (BeamPart != null)
            {
                //Initialize the report property
                BeamPart.GetReportProperty("PROFILE.WIDTH", ref functionReturnValue);
            }
            return functionReturnValue;
        }

        public static double PartWebThickness(Part BeamPart)
        {
            double functionReturnValue = 0;
            if (BeamPart != null)
            {
                //Initialize the report property
                BeamPart.GetReportProperty("PROFILE.WEB_THICKNESS", ref functionReturnValue);
            }
            return functionReturnValue;
        }

        public static double PartFlangeThickness(Part BeamPart)
        {
            double functionReturnValue = 0;
            if (BeamPart != null)
            {
                //Initialize the report property
                BeamPart.GetReportProperty("PROFILE.FLANGE_THICKNESS", ref functionReturnValue);
            }
            return functionReturnValue;
        }

        public static double PartLength(Part BeamPart)
        {
            double functionReturnValue = 0;
            if (BeamPart != null)
            {
                //Initialize the report property
                BeamPart.GetReportProperty("LENGTH_GROSS", ref functionReturnValue);
            }
            return functionReturnValue;
        }

        public static string PlateProfile(Part BeamPart)
        {
            return "PL" + PartWidth(BeamPart).ToString() + "X" + PartDepth(BeamPart).ToString();
        }
        #endregion
    }
}
