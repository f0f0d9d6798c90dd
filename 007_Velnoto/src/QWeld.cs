/*
 * Reads one weld definition from a JSON object and turns it into Tekla Structures welds, cutting
 * the connected plate where a groove or bevel is needed. The constructor fills the public fields.
 * GetReferenceText and the SetParameters and SetWeldParameters methods copy those values onto an
 * existing BaseWeld. WeldPlate, WeldPlateSimple, WeldPlateNoPrep and TackWeldObjects build and
 * insert new welds, and the Prep methods cut the plate first and return the segment a polygon weld
 * should follow. The static bAISCWeldMark flag, loaded by GetAISCWeldMark, is shared by every
 * instance and decides in SetParameters whether side 1 or side 2 goes below the reference line.
 */
using System;
using System.Text;
using Velnoto.json;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures;

namespace Velnoto
{
    /// <summary>
    /// Instances are mutable. ClearSecondWeld blanks side 2 in place, so every later call on the
    /// same object takes the single-sided branches.
    /// </summary>
    public class QWeld
    {
        /// <summary>
        /// Static and shared by all instances, so it affects every SetParameters call made after it
        /// changes. It stays true until GetAISCWeldMark overwrites it from the model's advanced
        /// option.
        /// </summary>
        public static bool bAISCWeldMark = true;

        /// <summary>
        /// Used only to identify the weld in exception messages.
        /// </summary>
        public int iId;

        /// <summary>
        /// Side 1 and side 2 weld kinds, compared case-sensitively against "FILLET", "CJP" and
        /// "PJP". Null, empty or whitespace means no weld on that side, and the branches below
        /// treat it as a separate case from an unknown string.
        /// </summary>
        public string sWeldType1;
        public string sWeldType2;
        public string sComment = string.Empty;

        /// <summary>
        /// Holds the raw second supplementary symbol. It is read only in WeldPlate's branch with a
        /// blank side 1, where it sets ShopWeld from side 2 instead of side 1.
        /// </summary>
        public string shopweld2;

        /// <summary>
        /// Compared against "BACKING" and "CONTOUR_CONVEX" when the matching weld side is blank,
        /// and, for side 1, against "SHOP_WELD" to derive bShopWeld.
        /// </summary>
        public string sSupplWeldSymbol1;
        public string sSupplWeldSymbol2;

        public string sDesignation;
        /// <summary>
        /// "beveled" or "square" selects a branch in PrepCJPWeld, PrepPJPFilletWeld and
        /// PrepFilletWeld. Any other value, including this empty default, falls through to each
        /// method's square-without-root-face branch.
        /// </summary>
        public string sRootFaceCutoff = string.Empty;

        /// <summary>
        /// Index 1 values feed the side that is below by default and index 2 values the side above.
        /// SetParameters with the AISC flag off is the one place where this is mirrored.
        /// </summary>
        public double dSize1;
        public double dSize2;
        public double dEffectiveSize1;
        public double dEffectiveSize2;
        public double dRootOpening;
        public double dRootFace;
        public double dObtuseSide;
        /// <summary>
        /// Groove angles are in degrees. The Prep methods convert them with π/180 before taking sin
        /// or cos, so 45 becomes about 0.785 rad.
        /// </summary>
        public double dGrooveAngle1;
        public double dGrooveAngle2;
        public double dGrooveRadius;

        /// <summary>
        /// Stays at the enum's default value when the electrode string matches none of the four
        /// digit pairs tested in the constructor.
        /// </summary>
        public BaseWeld.WeldElectrodeClassificationEnum eElectrodeClass;
        public double dElectrodeStrength;
        public double dElectrodeCoefficient;
        
        public bool bShopWeld;

        public double dLength;

        /// <summary>
        /// Reads every field by fixed key from jConnObj. Nothing is validated here: bad weld-type
        /// combinations only surface later as exceptions in the methods that build welds.
        /// </summary>
        public QWeld( JsonNamedValue jConnObj )
        {
            iId = jConnObj.GetInt( "id" );

            sWeldType1 = jConnObj.GetString( "weld_type_1" );
            sWeldType2 = jConnObj.GetString( "weld_type_2" );

            sDesignation = jConnObj.GetString( "designation" );

            dRootOpening = jConnObj.GetDouble( "root_opening" );
            dGrooveAngle1 = jConnObj.GetDouble( "groove_angle_1" );
            dGrooveAngle2 = jConnObj.GetDouble( "groove_angle_2" );
            dRootFace = jConnObj.GetDouble( "root_face" );
            dObtuseSide = jConnObj.GetDouble( "obtuse_side_cutoff" );
            dGrooveRadius = jConnObj.GetDouble( "groove_radius" );

            dSize1 = jConnObj.GetDouble( "size_1" );
            dSize2 = jConnObj.GetDouble( "size_2" );
            dEffectiveSize1 = jConnObj.GetDouble( "effective_size_1" );
            dEffectiveSize2 = jConnObj.GetDouble( "effective_size_2" );

            // The string must be non-null, since Contains is called on it directly. The tests run
            // in the order 70, 60, 80, 90 and the first match wins, so "E7018" maps to E70XX and
            // "E6013" to E60XX.
            string electrodeClass = jConnObj.GetString( "electrode_class" );

            if(electrodeClass.Contains("70"))
                eElectrodeClass = BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_CLASSIFICATION_E70XX;
            else if(electrodeClass.Contains("60"))
                eElectrodeClass = BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_CLASSIFICATION_E60XX;
            else if(electrodeClass.Contains("80"))
                eElectrodeClass = BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_CLASSIFICATION_E80XX;
            else if(electrodeClass.Contains("90"))
                eElectrodeClass = BaseWeld.WeldElectrodeClassificationEnum.WELD_ELECTRODE_CLASSIFICATION_E90XX;

            dElectrodeStrength = jConnObj.GetDouble( "electrode_strength" );
            dElectrodeCoefficient = jConnObj.GetDouble( "electrode_coefficient" );

            // The same key is read into swe1 and into sSupplWeldSymbol1. swe1 is used only to
            // compute bShopWeld below.
            string swe1 = jConnObj.GetString( "suppl_weld_symbol_1" );
            shopweld2 = jConnObj.GetString( "suppl_weld_symbol_2" );

            sSupplWeldSymbol1 = jConnObj.GetString( "suppl_weld_symbol_1" );
            sSupplWeldSymbol2 = jConnObj.GetString( "suppl_weld_symbol_2" );

            // Only an exact "SHOP_WELD" on side 1's supplementary symbol marks the weld as a shop
            // weld. Side 2's symbol affects ShopWeld only in one WeldPlate branch.
            bShopWeld = swe1 == "SHOP_WELD";

            sComment = jConnObj.GetString( "weld_comment" );
            sRootFaceCutoff = jConnObj.GetString( "root_face_cutoff" );

            // dLength is stored here, but no method in this class reads it.
            dLength = jConnObj.GetDouble( "length" );
        }

        /// <summary>
        /// Call this before SetParameters so the shared flag follows the model's XS_AISC_WELD_MARK
        /// setting. Because the flag is static, one call updates all instances.
        /// </summary>
        public static void GetAISCWeldMark()
        {
            TeklaStructuresSettings.GetAdvancedOption("XS_AISC_WELD_MARK", ref bAISCWeldMark);
        }

        /// <summary>
        /// Joins designation and comment with one space when both have text. For example, "W1" and
        /// "field" give "W1 field". If only one has text, that one is returned alone. If both are
        /// blank, sDesignation is returned unchanged, even if it is null or whitespace.
        /// </summary>
        public string GetReferenceText()
        {
            string refText;
            if (string.IsNullOrWhiteSpace(this.sComment))
            {
                refText = sDesignation;
            }
            else if (string.IsNullOrWhiteSpace(sDesignation))
            {
                refText = sComment;
            }
            else
            {
                refText = sDesignation + " " + sComment;
            }

            return refText;
        }

        /// <summary>
        /// Fills an existing weld in place, including electrode strength and coefficient, which
        /// SetWeldParameters does not set. With the AISC flag on, side 1 goes below and side 2
        /// above; with it off, the two sides are mirrored. An unknown side 1 type throws only after
        /// sizes, angles and the side 2 type have already been written to the weld.
        /// </summary>
        public void SetParameters( BaseWeld weld )
        {
            weld.ShopWeld = bShopWeld;
            weld.AroundWeld = false;
            weld.ElectrodeClassification = eElectrodeClass;
            weld.ElectrodeStrength = dElectrodeStrength;
            weld.ElectrodeCoefficient = dElectrodeCoefficient;

            weld.ReferenceText = GetReferenceText();

            // Sizes, angles and throats go to the sides first. Root face and opening start only on
            // side 1's face, and the CJP and PJP branches below copy them onto side 2's face as
            // well.
            if (bAISCWeldMark)
            {
                weld.SizeBelow = dSize1;
                weld.SizeAbove = dSize2;
                weld.AngleBelow = dGrooveAngle1;
                weld.AngleAbove = dGrooveAngle2;

                weld.RootFaceBelow = dRootFace;
                weld.RootFaceAbove = 0.0;
                weld.RootOpeningBelow = dRootOpening;
                weld.RootOpeningAbove = 0.0;
                weld.EffectiveThroatBelow = dEffectiveSize1;
                weld.EffectiveThroatAbove = dEffectiveSize2;

                // When sWeldType2 is a non-blank string other than FILLET, CJP or PJP, none of
                // these branches runs and TypeAbove keeps whatever value the weld already had.
                if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                }
                else if (this.sWeldType2 == "CJP")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.RootFaceAbove = dRootFace;
                    weld.RootOpeningAbove = dRootOpening;
                }
                else if (this.sWeldType2 == "PJP")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.RootFaceAbove = dRootFace;
                    weld.RootOpeningAbove = dRootOpening;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    if (this.sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                }

                // For CJP, the groove angle picks the shape: a groove_angle_1 of 45 gives a
                // single-bevel butt, while 0 or a negative value gives a square butt. PJP is
                // always single-bevel.
                switch (this.sWeldType1)
                {
                    case "FILLET":
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                        break;
                    case "CJP":
                        if (dGrooveAngle1 > 0)
                        {
                            weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        }
                        else
                        {
                            weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT;
                        }
                        break;
                    case "PJP":
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        break;
                    default:
                        throw new Exception("Invalid weld with sWeldType1 = '" + this.sWeldType1 + "' for weld.id = " + this.iId + ".");
                }
            }
            else
            {
                weld.SizeBelow = dSize2;
                weld.SizeAbove = dSize1;
                weld.AngleBelow = dGrooveAngle2;
                weld.AngleAbove = dGrooveAngle1;

                weld.RootFaceBelow = 0.0;
                weld.RootFaceAbove = dRootFace;
                weld.RootOpeningBelow = 0.0;
                weld.RootOpeningAbove = dRootOpening;
                weld.EffectiveThroatBelow = dEffectiveSize2;
                weld.EffectiveThroatAbove = dEffectiveSize1;

                if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                }
                else if (this.sWeldType2 == "CJP")
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.RootFaceBelow = dRootFace;
                    weld.RootOpeningBelow = dRootOpening;
                }
                else if (this.sWeldType2 == "PJP")
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.RootFaceBelow = dRootFace;
                    weld.RootOpeningBelow = dRootOpening;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    if (this.sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                }

                // Side 1's type now sets TypeAbove. The CJP test still reads dGrooveAngle1, which
                // matches the AngleAbove value assigned above.
                switch (this.sWeldType1)
                {
                    case "FILLET":
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                        break;
                    case "CJP":
                        if (dGrooveAngle1 > 0)
                        {
                            weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        }
                        else
                        {
                            weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT;
                        }
                        break;
                    case "PJP":
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        break;
                    default:
                        throw new Exception("Invalid weld with sWeldType1 = '" + this.sWeldType1 + "' for weld.id = " + this.iId + ".");
                }
            }

        }

        /// <summary>
        /// Always puts side 1 below, whatever the AISC flag. Each case writes only the properties
        /// that its weld types use, so everything else on the passed weld stays as it was. An
        /// unrecognised side 1 type throws after ShopWeld, electrode class and reference text have
        /// already been set.
        /// </summary>
        public void SetWeldParameters(BaseWeld weld)
        {
            weld.ShopWeld = bShopWeld;
            weld.AroundWeld = false;
            weld.ElectrodeClassification = eElectrodeClass;
            weld.ReferenceText = GetReferenceText();

            switch (this.sWeldType1)
            {
                case "FILLET":
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeBelow = dSize1;

                    // Only a FILLET side 2 gets a size here. A CJP or PJP side 2 under a fillet
                    // side 1 falls through to the supplementary-symbol checks, which use the same
                    // PLUG, BEVEL_BACKING and NONE mapping as SetParameters.
                    if (this.sWeldType2 == "FILLET")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                        weld.SizeAbove = dSize2;
                    }
                    else if (this.sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    break;
                case "CJP":
                    // A positive groove angle selects a bevel and records that angle. Otherwise a
                    // square butt is used and AngleBelow is left unchanged. Root face, root
                    // opening and effective throat are set in both cases.
                    if (dGrooveAngle1 > 0)
                    {
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        weld.AngleBelow = dGrooveAngle1;
                    }
                    else
                    {
                        weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT;
                    }
                    weld.RootFaceBelow = dRootFace;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.EffectiveThroatBelow = dEffectiveSize1;

                    // Only a matching CJP side 2 gets a bevel above, with its own angle and
                    // throat. The root face and opening on the above side are not set in this
                    // method.
                    if (this.sWeldType2 == "CJP")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        weld.AngleAbove = dGrooveAngle2;
                        weld.EffectiveThroatAbove = dEffectiveSize2;
                    }
                    else if (this.sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    break;
                case "PJP":
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootFaceBelow = dRootFace;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.SizeBelow = dSize1;
                    weld.EffectiveThroatBelow = dEffectiveSize1;
                    // PJP side 1 accepts a PJP or FILLET side 2. Any other side 2 value falls to
                    // the supplementary symbol, just as in the other cases.
                    if (this.sWeldType2 == "PJP")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                        weld.AngleAbove = dGrooveAngle2;
                        weld.EffectiveThroatAbove = dEffectiveSize2;
                    }
                    else if (this.sWeldType2 == "FILLET")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                        weld.SizeAbove = dSize2;
                    }
                    else if (this.sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    break;
                default:
                    throw new Exception("Invalid weld with sWeldType1 = '" + this.sWeldType1 + "' for weld.id = " + this.iId + ".");
            }
        }

        /// <summary>
        /// Builds a weld that is not inserted and has no main or secondary object; the caller must
        /// attach the parts and insert it. A side counts as a fillet only when its size is
        /// positive: dSize1 = 8 and dSize2 = 0 give an 8 fillet below and nothing above.
        /// </summary>
        public Weld GetNewFilletWeld()
        {
            Weld weld = new Weld();
            weld.SizeAbove = dSize2;
            weld.SizeBelow = dSize1;
            weld.AroundWeld = false;
            weld.ShopWeld = bShopWeld;

            if (dSize2 > 0.0)
                weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
            else
                weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;

            if (dSize1 > 0.0)
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
            else
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;

            return weld;
        }

        /// <summary>
        /// For a CJP side 1, the types and angles come from SetWeldParameters, and then every size,
        /// root opening, throat and root face is zeroed, so only the groove shape remains. Every
        /// other side 1 value, including PJP, gets the plain fillet weld from GetNewFilletWeld.
        /// </summary>
        public Weld GetNewFlangeWeld()
        {
            if (this.sWeldType1 == "CJP")
            {
                Weld flangeWeld = new Weld();
                SetWeldParameters(flangeWeld);

                flangeWeld.SizeAbove = 0;
                flangeWeld.SizeBelow = 0;
                flangeWeld.RootOpeningAbove = 0;
                flangeWeld.RootOpeningBelow = 0;
                flangeWeld.EffectiveThroatAbove = 0;
                flangeWeld.EffectiveThroatBelow = 0;
                flangeWeld.RootFaceAbove = 0;
                flangeWeld.RootFaceBelow = 0;

                return flangeWeld;
            }
            else
            {
                return GetNewFilletWeld();
            }
        }

        /// <summary>
        /// Inserts a weld between the two objects with a temporary work plane. Its origin is the
        /// intersect plane's origin, its Y axis is the plane normal and its X axis is mainSideVec,
        /// so that WELD_POSITION_PLUS_X points along mainSideVec. Only fillet types and sizes are
        /// set; for any other side 1 type, the weld is inserted with its default types.
        /// </summary>
        public void TackWeldObjects(Model model, ModelObject main, ModelObject plate, GeometricPlane intersectplane, Vector mainSideVec)
        {
            Weld weld = new Weld() { MainObject = main, SecondaryObject = plate, AroundWeld = false, ElectrodeClassification = eElectrodeClass, ShopWeld = bShopWeld };
            weld.ReferenceText = this.GetReferenceText();

            CoordinateSystem newCoordSys = new CoordinateSystem();
            newCoordSys.Origin = intersectplane.Origin;
            newCoordSys.AxisY = intersectplane.Normal;
            newCoordSys.AxisX = mainSideVec;

            // The current plane is saved before switching, because the weld position is
            // interpreted in whichever work plane is active when Insert runs. The saved plane is
            // restored after the insert.
            TransformationPlane oldTransPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            TransformationPlane newTransPlane = new TransformationPlane(newCoordSys);
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(newTransPlane);

            if (this.sWeldType1 == "FILLET")
            {
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                weld.SizeBelow = this.dSize1;

                if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = this.dSize2;
                }
            }

            weld.Position = Weld.WeldPositionEnum.WELD_POSITION_PLUS_X;
            // The label is the main part's GUID followed by the secondary part's GUID, so any two
            // welds between the same parts in the same order get the same label.
            weld.SetLabel(weld.MainObject.Identifier.GUID.ToString() + weld.SecondaryObject.Identifier.GUID.ToString());
            weld.Insert();
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(oldTransPlane);
        }

        /// <summary>
        /// Handles fillet-only welds itself and returns the inserted weld. If either side is CJP,
        /// PJP or another non-fillet value, it calls the PolygonWeld overload of WeldPlate with the
        /// same offsets and returns null, even when that polygon weld was created.
        /// </summary>
        public Weld WeldPlateSimple(
            Model model,
            ModelObject main,
            ModelObject plate,
            WeldPos pos,
            LineSegment edgeseg,
            GeometricPlane intersectplane,
            Vector objectNormal,
            double thickness,
            double startOffset = 0,
            double endOffset = 0,
            LineSegment plateCenterEdge = null
        )
        {
            // Both flags treat a blank side as fillet-compatible. A blank side 1 with a fillet or
            // blank side 2 passes this check but then returns null in the else branch below
            // without creating anything.
            bool isFilletColumnOrTransom = this.sWeldType1 == "FILLET" || string.IsNullOrWhiteSpace(this.sWeldType1);
            bool isFilletKickerOrTransom = this.sWeldType2 == "FILLET" || string.IsNullOrWhiteSpace(this.sWeldType2);
            if (!isFilletColumnOrTransom || !isFilletKickerOrTransom)
            {
                WeldPlate(main, plate, edgeseg, intersectplane, objectNormal, thickness, startOffset, endOffset, plateCenterEdge);
                return null;
            }
            #region CreateWeld
            Weld weld = new Weld() { MainObject = main, SecondaryObject = plate, AroundWeld = false, ElectrodeClassification = eElectrodeClass, ShopWeld = bShopWeld };
            weld.ReferenceText = this.GetReferenceText();
            if (this.sWeldType1 == "FILLET")
            {
                // The plate is cut before the weld object exists. The bevel or square preparation
                // depends on sRootFaceCutoff, and the weld is then inserted against the
                // already-cut plate.
                this.PrepFilletWeld(plate, edgeseg, objectNormal, intersectplane, thickness);

                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                weld.SizeBelow = this.dSize1;

                // Side 2 follows the same rules as the polygon-weld methods: a fillet gets its
                // size, and a blank side uses the supplementary symbol with a size of zero.
                if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = this.dSize2;
                }
                else if (this.sSupplWeldSymbol2 == "BACKING")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    weld.SizeAbove = 0;
                }
                else if (this.sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    weld.SizeAbove = 0;
                }
                else
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    weld.SizeAbove = 0;
                }
            }
            else
            {
                return null;
            }
            #endregion

            // Set weld coordinate system (swap x-axis due to UCS)
            CoordinateSystem newCoordSys = new CoordinateSystem() { Origin = Util.Midpoint(edgeseg), AxisY = intersectplane.Normal, AxisX = -1 * objectNormal };
            // The weld is inserted under a plane centred on the edge midpoint, with Y along the
            // intersect plane normal. Its minus-Y position is read in that frame, and the previous
            // plane is restored right after Insert.
            TransformationPlane oldTransPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
            TransformationPlane newTransPlane = new TransformationPlane(newCoordSys);
            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(newTransPlane);
            if (pos == WeldPos.TopFlange)
                weld.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_Y;
            else
                weld.Position = Weld.WeldPositionEnum.WELD_POSITION_MINUS_Y;
            weld.SetLabel(weld.MainObject.Identifier.GUID.ToString() + weld.SecondaryObject.Identifier.GUID.ToString());
            weld.Insert();

            model.GetWorkPlaneHandler().SetCurrentTransformationPlane(oldTransPlane);

            // Runs only after the insert and the plane restore. It reads back the stored weld,
            // checks which face it landed on, and may swap its sides under the same coordinate
            // system.
            SetBelowAboveWeld(weld, plate, objectNormal, intersectplane.Normal, thickness, model, newCoordSys);
            return weld;
        }

        /// <summary>
        /// Makes sure side 1's values appear on the correct side of the inserted weld. It works out
        /// whether the weld lies on the "above" face, picks the first property that differs between
        /// the two sides, and if the weld's above side does not hold the expected value, swaps
        /// every paired property and modifies the weld.
        /// </summary>
        public void SetBelowAboveWeld(Weld weld, ModelObject plate, Vector objectNormal, Vector intersectplanenormal, double thickness, Model model, CoordinateSystem newcoordsys)
        {
            // Select reloads the weld's stored properties from the model. The comparisons below
            // therefore see what Insert actually produced, not only what was assigned before it.
            weld.Select();
            // can skip if all the parameters are the same
            if (weld.SizeAbove == weld.SizeBelow && weld.AngleAbove == weld.AngleBelow && weld.ContourAbove == weld.ContourBelow && weld.EffectiveThroatAbove == weld.EffectiveThroatBelow &&
                weld.FinishAbove == weld.FinishBelow && weld.LengthAbove == weld.LengthBelow && weld.PitchAbove == weld.PitchBelow && weld.PrefixAboveLine == weld.PrefixBelowLine &&
                weld.RootFaceAbove == weld.RootFaceBelow && weld.RootOpeningAbove == weld.RootOpeningBelow && weld.TypeAbove == weld.TypeBelow)
                return;

            // toBeamSide is the object normal, flipped when it points away from the intersect
            // plane's normal, so it always faces the same half-space as that normal. A
            // non-negative projection of the plate-origin-to-weld-origin vector onto it counts as
            // above.
            var dot = objectNormal.Dot(intersectplanenormal);
            var plateToBeamCenter = new Vector(weld.GetCoordinateSystem().Origin - plate.GetCoordinateSystem().Origin);
            var toBeamSide = new Vector((Point)objectNormal);
            if (dot < 0)
                toBeamSide *= -1;
            bool above = plateToBeamCenter.Dot(toBeamSide) >= 0; // if the vectors are directed towards each other, then the weld is above
                                                                 // if not, then the weld is below

            bool changeaboveposition = false;

            // Only the first differing property in the order size, effective throat, groove angle,
            // type is checked. For example, with dSize1 = 8, dSize2 = 5 and the weld on the above
            // face, a SizeAbove of 5 is not within 0.1 of 8, so the sides are swapped.
            if (above)
            {
                if (this.dSize1 != this.dSize2)
                {
                    if (!Util.Equal(weld.SizeAbove, this.dSize1, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.dEffectiveSize1 != this.dEffectiveSize2)
                {
                    if (!Util.Equal(weld.EffectiveThroatAbove, this.dEffectiveSize1, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.dGrooveAngle1 != this.dGrooveAngle2)
                {
                    if (!Util.Equal(weld.AngleAbove, this.dGrooveAngle1, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.sWeldType1 != this.sWeldType2)
                {
                    if (this.sWeldType1 == "FILLET")
                    {
                        if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET)
                        {
                            changeaboveposition = true;
                        }
                    }
                    else if (this.sWeldType1 == "CJP")
                    {
                        if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG)
                        {
                            changeaboveposition = true;
                        }
                    }
                    else if (this.sWeldType1 == "PJP")
                    {
                        if (this.sWeldType2 == "FILLET")
                        {
                            if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET)
                            {
                                changeaboveposition = true;
                            }
                        }
                        else if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                        {
                            changeaboveposition = true;
                        }
                    }
                }
            }
            else
            {
                if (this.dSize1 != this.dSize2)
                {
                    if (!Util.Equal(weld.SizeAbove, this.dSize2, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.dEffectiveSize1 != this.dEffectiveSize2)
                {
                    if (!Util.Equal(weld.EffectiveThroatAbove, this.dEffectiveSize2, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.dGrooveAngle1 != this.dGrooveAngle2)
                {
                    if (!Util.Equal(weld.AngleAbove, this.dGrooveAngle2, 0.1))
                    {
                        changeaboveposition = true;
                    }
                }
                else if (this.sWeldType1 != this.sWeldType2)
                {
                    if (this.sWeldType2 == "FILLET")
                    {
                        if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET)
                        {
                            changeaboveposition = true;
                        }
                    }
                    else if (this.sWeldType2 == "CJP")
                    {
                        if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG)
                        {
                            changeaboveposition = true;
                        }
                    }
                    else if (this.sWeldType2 == "PJP")
                    {
                        if (this.sWeldType1 == "FILLET")
                        {
                            if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET)
                            {
                                changeaboveposition = true;
                            }
                        }
                        else if (weld.TypeAbove != BaseWeld.WeldTypeEnum.WELD_TYPE_NONE)
                        {
                            changeaboveposition = true;
                        }
                    }
                }
            }



            // Every paired property is swapped together, so the two sides change places without
            // mixing their values. angleAbove is reused as the temporary for all the double-valued
            // pairs.
            if (changeaboveposition)
            {
                double angleAbove = weld.AngleAbove;
                weld.AngleAbove = weld.AngleBelow;
                weld.AngleBelow = angleAbove;

                Weld.WeldContourEnum contourAbove = weld.ContourAbove;
                weld.ContourAbove = weld.ContourBelow;
                weld.ContourBelow = contourAbove;

                angleAbove = weld.EffectiveThroatAbove;
                weld.EffectiveThroatAbove = weld.EffectiveThroatBelow;
                weld.EffectiveThroatBelow = angleAbove;

                Weld.WeldFinishEnum finishAbove = weld.FinishAbove;
                weld.FinishAbove = weld.FinishBelow;
                weld.FinishBelow = finishAbove;

                angleAbove = weld.LengthAbove;
                weld.LengthAbove = weld.LengthBelow;
                weld.LengthBelow = angleAbove;

                angleAbove = weld.PitchAbove;
                weld.PitchAbove = weld.PitchBelow;
                weld.PitchBelow = angleAbove;

                string refText = weld.PrefixAboveLine;
                weld.PrefixAboveLine = weld.PrefixBelowLine;
                weld.PrefixBelowLine = refText;

                angleAbove = weld.RootFaceAbove;
                weld.RootFaceAbove = weld.RootFaceBelow;
                weld.RootFaceBelow = angleAbove;

                angleAbove = weld.RootOpeningAbove;
                weld.RootOpeningAbove = weld.RootOpeningBelow;
                weld.RootOpeningBelow = angleAbove;

                angleAbove = weld.SizeAbove;
                weld.SizeAbove = weld.SizeBelow;
                weld.SizeBelow = angleAbove;

                Weld.WeldTypeEnum sideAbove = weld.TypeAbove;
                weld.TypeAbove = weld.TypeBelow;
                weld.TypeBelow = sideAbove;

                // Modify runs under the coordinate system used at insertion, so the weld's
                // position keeps the meaning it had when it was created.
                TransformationPlane oldTransPlane = model.GetWorkPlaneHandler().GetCurrentTransformationPlane();
                TransformationPlane newTransPlane = new TransformationPlane(newcoordsys);
                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(newTransPlane);

                weld.Modify();

                model.GetWorkPlaneHandler().SetCurrentTransformationPlane(oldTransPlane);
            }
        }

        /// <summary>
        /// Builds a polygon weld from the side types, cutting the plate through the matching Prep
        /// method. It then applies the start and end offsets and inserts the weld, returning it or
        /// null if Insert fails. Unsupported combinations return null without a weld, but the plate
        /// may already be cut when that happens. CJP with an unknown side 2, and FILLET with PJP,
        /// throw.
        /// </summary>
        public PolygonWeld WeldPlate(
            ModelObject main,
            ModelObject plate,
            LineSegment edgeseg,
            GeometricPlane intersectplane,
            Vector objectNormal,
            double thickness,
            double startOffset = 0,
            double endOffset = 0,
            LineSegment plateCenterEdge = null)
        {
            // dSkew is the angle between the two normals minus 90°, in radians: perpendicular
            // normals give 0, and normals 60° apart give about -0.52. It is used only to require
            // an unskewed joint in the branch with a blank side 1.
            double dSkew = intersectplane.Normal.GetNormal().GetAngleBetween(objectNormal) - Math.PI / 2;
            #region CreateWeld
            PolygonWeld weld = new PolygonWeld() { MainObject = main, SecondaryObject = plate, AroundWeld = false, ElectrodeClassification = eElectrodeClass, ShopWeld = bShopWeld };
            weld.ReferenceText = this.GetReferenceText();
            // Stays null until a branch calls a Prep method or takes the edge itself. Every branch
            // that leaves it null returns or throws before the offset code dereferences it.
            LineSegment polygonWeldSeg = null;
            if (this.sWeldType1 == "CJP")
            {
                if (this.sWeldType2 == "CJP")
                {
                    // CJP on both sides uses a double bevel cut. Both bevel angles are taken from
                    // groove_angle_1, and root face and opening are mirrored on both sides.
                    polygonWeldSeg = this.PrepDoubleBevelWeld(plate, edgeseg, objectNormal, intersectplane.Normal.GetNormal(), thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.AngleAbove = dGrooveAngle1;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    // A CJP with a fillet on the other side cuts a single bevel through
                    // PrepCJPWeld and puts the fillet, sized by dSize2, on the above side.
                    polygonWeldSeg = this.PrepCJPWeld(plate, edgeseg, objectNormal, intersectplane.Normal, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    // Only this CJP call, and the blank-side-1 branch below, pass plateCenterEdge.
                    // In PrepCJPWeld's square-without-root-face path it can deepen the bevel cut
                    // so that the cut reaches the far end of the plate's centre edge.
                    polygonWeldSeg = PrepCJPWeld(plate, edgeseg, objectNormal, intersectplane.Normal, thickness, plateCenterEdge);
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'CJP' and sWeldType2 = " + this.sWeldType2 + " for weld.id = " + this.iId + ".");
                }
            }
            else if (this.sWeldType1 == "FILLET")
            {
                if (this.sWeldType2 == "PJP")
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP' for weld.id = " + this.iId + ".");
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    // Fillet welds follow the original edge, because PrepFilletWeld returns no
                    // segment.
                    this.PrepFilletWeld(plate, edgeseg, objectNormal, intersectplane, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = dSize1;
                    polygonWeldSeg = edgeseg;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    this.PrepFilletWeld(plate, edgeseg, objectNormal, intersectplane, thickness);

                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    weld.SizeBelow = dSize1;
                    weld.SizeAbove = 0;
                    polygonWeldSeg = edgeseg;
                }
                else
                {
                    return null;
                }
            }
            else if (this.sWeldType1 == "PJP")
            {
                // PJP side 1 writes all of its below properties first. Each side 2 branch then
                // adds only the above side.
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                weld.AngleBelow = dGrooveAngle1;
                weld.RootOpeningBelow = dRootOpening;
                weld.RootFaceBelow = dRootFace;
                weld.EffectiveThroatBelow = dEffectiveSize1;
                weld.SizeBelow = dSize1;
                if (this.sWeldType2 == "PJP")
                {
                    polygonWeldSeg = PrepDoubleBevelWeld(plate, edgeseg, objectNormal, intersectplane.Normal.GetNormal(), thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.AngleAbove = dGrooveAngle2;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.SizeAbove = dSize2;
                    weld.EffectiveThroatAbove = dEffectiveSize2;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    // PJP with a fillet or a blank side 2 uses the single-side PJP preparation.
                    // Only a PJP on both sides uses the double bevel cut.
                    polygonWeldSeg = PrepPJPFilletWeld(plate, edgeseg, objectNormal, intersectplane.Normal, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    polygonWeldSeg = PrepPJPFilletWeld(plate, edgeseg, objectNormal, intersectplane.Normal, thickness);
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    weld.SizeAbove = 0;
                    weld.AngleAbove = 0;
                    weld.RootOpeningAbove = 0;
                    weld.RootFaceAbove = 0;
                    weld.EffectiveThroatAbove = 0;
                }
                else
                {
                    return null;
                }
            }
            else if (Math.Round(dSkew, 2) == 0
            && string.IsNullOrWhiteSpace(this.sWeldType1)
            && this.sWeldType2 == "CJP")
            {
                polygonWeldSeg = PrepCJPWeld(plate, edgeseg, objectNormal, intersectplane.Normal, thickness, plateCenterEdge);
                if (sSupplWeldSymbol1 == "BACKING")
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                }
                else if (sSupplWeldSymbol1 == "CONTOUR_CONVEX")
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                }
                else
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                }

                weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                weld.SizeAbove = 0;
                weld.SizeBelow = 0;
                weld.AngleAbove = dGrooveAngle2;
                weld.RootOpeningAbove = dRootOpening;
                weld.RootFaceAbove = dRootFace;
                // With side 1 blank, the shop flag comes from side 2's supplementary symbol and
                // replaces the side 1 value set at construction.
                weld.ShopWeld = shopweld2 == "SHOP_WELD";
            }
            else
            {
                return null;
            }
            #endregion

            // Offsets move the ends inward along the segment's direction vector. A positive
            // startOffset moves Point1 toward Point2, and a positive endOffset moves Point2 back
            // toward Point1. Zero leaves that end unchanged.
            if (startOffset != 0)
            {
                polygonWeldSeg.Point1 = polygonWeldSeg.Point1 + startOffset * polygonWeldSeg.GetDirectionVector();
            }

            if (endOffset != 0)
            {
                polygonWeldSeg.Point2 = polygonWeldSeg.Point2 + -endOffset * polygonWeldSeg.GetDirectionVector();
            }

            // The points go in reversed order, Point2 then Point1, which sets the direction of the
            // weld polygon.
            weld.Polygon.Points.Add(polygonWeldSeg.Point2);
            weld.Polygon.Points.Add(polygonWeldSeg.Point1);
            weld.SetLabel(weld.MainObject.Identifier.GUID.ToString() + weld.SecondaryObject.Identifier.GUID.ToString());
            if (weld.Insert()) return weld;
            return null;
        }


        /// <summary>
        /// Same type mapping as the PolygonWeld overload, with two differences. It returns nothing
        /// and ignores Insert's result, and it has no branch for a blank side 1, so any side 1
        /// other than CJP, FILLET or PJP returns without welding. addLengthwiseOffset lengthens the
        /// edge used for cutting.
        /// </summary>
        public void WeldPlate(
            ModelObject main,
            ModelObject part,
            LineSegment edgeseg,
            GeometricPlane intersectplane,
            Vector objectNormal,
            double thickness,
            bool addLengthwiseOffset = false,
            LineSegment plateCenterEdge = null)
        {
            #region CreateWeld
            PolygonWeld weld = new PolygonWeld() { MainObject = main, SecondaryObject = part, AroundWeld = false, ElectrodeClassification = eElectrodeClass, ShopWeld = bShopWeld };
            weld.ReferenceText = this.GetReferenceText();
            LineSegment polygonWeldSeg = null;

            Vector partDirection = edgeseg.GetDirectionVector();
            LineSegment oddPartEdgeSeg = edgeseg;
            // The cut edge is extended by one direction vector at each end, so the preparation cut
            // runs past both ends of the part.
            if (addLengthwiseOffset)
            {
                oddPartEdgeSeg = new LineSegment(edgeseg.Point1 + (-1 * partDirection), edgeseg.Point2 + (1 * partDirection));
            }
            
            if (this.sWeldType1 == "CJP")
            {
                if (this.sWeldType2 == "CJP")
                {
                    polygonWeldSeg = this.PrepDoubleBevelWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal.GetNormal(), thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.AngleAbove = dGrooveAngle1;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    polygonWeldSeg = this.PrepCJPWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    polygonWeldSeg = PrepCJPWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal, thickness, plateCenterEdge);
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'CJP' and sWeldType2 = " + this.sWeldType2 + " for weld.id = " + this.iId + ".");
                }
            }
            else if (this.sWeldType1 == "FILLET")
            {
                if (this.sWeldType2 == "PJP")
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP' for weld.id = " + this.iId + ".");
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    this.PrepFilletWeld(part, oddPartEdgeSeg, objectNormal, intersectplane, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = dSize1;
                    // Fillet branches weld along the original edge, not the lengthened one, so the
                    // shrink step below still moves both ends inward by one direction vector.
                    polygonWeldSeg = edgeseg;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    this.PrepFilletWeld(part, oddPartEdgeSeg, objectNormal, intersectplane, thickness);

                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                    weld.SizeBelow = dSize1;
                    weld.SizeAbove = 0;
                    polygonWeldSeg = edgeseg;
                }
                else
                {
                    return;
                }
            }
            else if (this.sWeldType1 == "PJP")
            {
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                weld.AngleBelow = dGrooveAngle1;
                weld.RootOpeningBelow = dRootOpening;
                weld.RootFaceBelow = dRootFace;
                weld.EffectiveThroatBelow = dEffectiveSize1;
                weld.SizeBelow = dSize1;
                if (this.sWeldType2 == "PJP")
                {
                    polygonWeldSeg = PrepDoubleBevelWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal.GetNormal(), thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.AngleAbove = dGrooveAngle2;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.SizeAbove = dSize2;
                    weld.EffectiveThroatAbove = dEffectiveSize2;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    polygonWeldSeg = PrepPJPFilletWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal, thickness);

                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    polygonWeldSeg = PrepPJPFilletWeld(part, oddPartEdgeSeg, objectNormal, intersectplane.Normal, thickness);
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                    weld.SizeAbove = 0;
                    weld.AngleAbove = 0;
                    weld.RootOpeningAbove = 0;
                    weld.RootFaceAbove = 0;
                    weld.EffectiveThroatAbove = 0;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
            #endregion

            // The Prep segments are derived end for end from the lengthened edge. Pulling each end
            // back by the same direction vector returns the weld to the original span.
            if (addLengthwiseOffset)
            {
                polygonWeldSeg = new LineSegment(polygonWeldSeg.Point1 + (1 * partDirection), polygonWeldSeg.Point2 + (-1 * partDirection));
            }
            
            weld.Polygon.Points.Add(polygonWeldSeg.Point2);
            weld.Polygon.Points.Add(polygonWeldSeg.Point1);
            weld.SetLabel(weld.MainObject.Identifier.GUID.ToString() + weld.SecondaryObject.Identifier.GUID.ToString());
            weld.Insert();
        }
        
        /// <summary>
        /// Sets the same weld types as WeldPlate but cuts nothing and always welds along the given
        /// edge. Unlike the other builders, a FILLET or PJP side 1 with an unrecognised side 2
        /// still inserts a weld with only side 1 filled. A side 1 outside the three kinds returns
        /// without inserting.
        /// </summary>
        public void WeldPlateNoPrep(
            ModelObject main,
            ModelObject plate,
            LineSegment edgeseg
            )
        {
            #region CreateWeld
            PolygonWeld weld = new PolygonWeld() { MainObject = main, SecondaryObject = plate, AroundWeld = false, ElectrodeClassification = eElectrodeClass, ShopWeld = bShopWeld };
            weld.ReferenceText = this.GetReferenceText();
            LineSegment polygonWeldSeg = edgeseg;
            if (this.sWeldType1 == "CJP")
            {
                if (this.sWeldType2 == "CJP")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.AngleAbove = dGrooveAngle1;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }

                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.SizeAbove = 0;
                    weld.SizeBelow = 0;
                    weld.AngleBelow = dGrooveAngle1;
                    weld.RootOpeningBelow = dRootOpening;
                    weld.RootFaceBelow = dRootFace;
                }
                else
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'CJP' and sWeldType2 = " + this.sWeldType2 + " for weld.id = " + this.iId + ".");
                }
            }
            else if (this.sWeldType1 == "FILLET")
            {
                if (this.sWeldType2 == "PJP")
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP' for weld.id = " + this.iId + ".");
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                    weld.SizeBelow = dSize1;
                    polygonWeldSeg = edgeseg;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                    weld.SizeBelow = dSize1;
                    weld.SizeAbove = 0;
                    polygonWeldSeg = edgeseg;
                }
            }
            else if (this.sWeldType1 == "PJP")
            {
                weld.TypeBelow = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                weld.AngleBelow = dGrooveAngle1;
                weld.RootOpeningBelow = dRootOpening;
                weld.RootFaceBelow = dRootFace;
                weld.EffectiveThroatBelow = dEffectiveSize1;
                weld.SizeBelow = dSize1;
                if (this.sWeldType2 == "PJP")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT;
                    weld.AngleAbove = dGrooveAngle2;
                    weld.RootOpeningAbove = dRootOpening;
                    weld.RootFaceAbove = dRootFace;
                    weld.SizeAbove = dSize2;
                    weld.EffectiveThroatAbove = dEffectiveSize2;
                }
                else if (this.sWeldType2 == "FILLET")
                {
                    weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_FILLET;
                    weld.SizeAbove = dSize2;
                }
                else if (string.IsNullOrWhiteSpace(this.sWeldType2))
                {
                    if (sSupplWeldSymbol2 == "BACKING")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_PLUG;
                    }
                    else if (sSupplWeldSymbol2 == "CONTOUR_CONVEX")
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_BEVEL_BACKING;
                    }
                    else
                    {
                        weld.TypeAbove = BaseWeld.WeldTypeEnum.WELD_TYPE_NONE;
                    }
                    weld.SizeAbove = 0;
                    weld.AngleAbove = 0;
                    weld.RootOpeningAbove = 0;
                    weld.RootFaceAbove = 0;
                    weld.EffectiveThroatAbove = 0;
                }
            }
            else
            {
                return;
            }
            #endregion

            weld.Polygon.Points.Add(polygonWeldSeg.Point2);
            weld.Polygon.Points.Add(polygonWeldSeg.Point1);
            weld.SetLabel(weld.MainObject.Identifier.GUID.ToString() + weld.SecondaryObject.Identifier.GUID.ToString());
            weld.Insert();
        }

        /// <summary>
        /// Cuts a double bevel, a flat root cut plus two angled cuts, into the plate edge and
        /// returns the edge shifted to where the weld line should lie. It throws when the skew
        /// leaves no room for the groove angle or when the root face exceeds the plate thickness.
        /// </summary>
        public LineSegment PrepDoubleBevelWeld( ModelObject plate, LineSegment edgeseg, Vector objectNormal, Vector surfaceNormal, double plateThickness )
        {
            // Setup Geometry
            double dSkew = surfaceNormal.GetAngleBetween(objectNormal) - Math.PI / 2;
            // Groove angle in radians. The sin and cos values below set the tilt of both bevel
            // faces away from the surface normal.
            double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
            double dSkewAngleSin = Math.Sin(dSkewAngle);
            double dSkewAngleCos = Math.Cos(dSkewAngle);

            // The check is |skew| ≥ 90° − groove. With a 45° groove, a 50° skew throws and a 30°
            // skew passes.
            if (Math.Abs(dSkew) >= Math.PI / 2 - dSkewAngle)
                throw new Exception("Invalid weld with sWeldType1 = 'CJP' and sWeldType2 = 'CJP', skew angle is greater than groove_angle for weld.id = " + this.iId + ".");

            if (dRootFace > plateThickness)
            {
                throw new Exception("Invalid weld: root-face larger than plate thickness.");
            }

            // The plate thickness measured along the skewed joint. A 20 plate gives 20 at 0° skew
            // and 40 at 60° skew.
            double adjustedRootThickness = plateThickness / Math.Cos(dSkew);
            // y is the root opening plus half the bevelled depth times tan(groove). With opening
            // 3, thickness 20, no skew, root face 2 and a 45° groove: y = 3 + 18 · 1 · 0.5 = 12.
            double y = ( dRootOpening + ( adjustedRootThickness - dRootFace ) * dSkewAngleSin * 0.5 / dSkewAngleCos );

            Point edgeMidpoint = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);
            Point edgeMidpointMinusThickness = edgeMidpoint + (plateThickness * objectNormal);

            // planeBiDirectionV1 runs along the edge. planeNormalV1 lies in the plate across the
            // edge. planeBiDirectionV2 lies in the surface across the edge. planeNormalV2 and
            // planeNormalV3 are the two bevel directions, tilted by the groove angle from the
            // negative surface normal to either side.
            Vector planeBiDirectionV1 = objectNormal.Cross(surfaceNormal);
            Vector planeNormalV1 = planeBiDirectionV1.Cross(objectNormal).GetNormal();
            Vector planeBiDirectionV2 = surfaceNormal.Cross(planeBiDirectionV1).GetNormal();
            Vector planeNormalV2 = new Vector((Point)(planeBiDirectionV2 * -dSkewAngleSin) + (Point)(surfaceNormal * -dSkewAngleCos));
            Vector planeNormalV3 = new Vector((Point)(planeBiDirectionV2 * dSkewAngleSin) + (Point)(surfaceNormal * -dSkewAngleCos));

            Line lineEdgeMidpointCut = new Line(edgeMidpoint, planeNormalV1);
            Line lineEdgeMidpointMinusThicknessCut = new Line(edgeMidpointMinusThickness, planeNormalV1);

            GeometricPlane planeV2 = new GeometricPlane(edgeMidpoint + dRootOpening * surfaceNormal, surfaceNormal);
            GeometricPlane planeV3 = new GeometricPlane(edgeMidpoint + y * surfaceNormal, surfaceNormal);
            // lineV2 and lineV3 are where the cross-section lines through the two plate faces
            // reach depth y. From there, lineV4 and lineV5 run back at the groove angle to the
            // root-opening plane, which gives the outer corners of the two bevels.
            Point lineV2 = Intersection.LineToPlane(lineEdgeMidpointCut, planeV3);
            Point lineV3 = Intersection.LineToPlane(lineEdgeMidpointMinusThicknessCut, planeV3);
            Line lineV4 = new Line(lineV2, new Vector((Point)(-dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * planeBiDirectionV2)));
            Line lineV5 = new Line(lineV3, new Vector((Point)(-dSkewAngleSin * surfaceNormal) + (Point)(-dSkewAngleCos * planeBiDirectionV2)));

            Point Point1FinalV1 = Intersection.LineToPlane(lineV4, planeV2);
            Point Point2FinalV1 = Intersection.LineToPlane(lineV5, planeV2);

            // Gets the 3 points made off of the cut 
            // The bot point, the top point, and the midpoint of the bot and top point 
            Point cutpointv2 = new Point(0.5 * (Point1FinalV1.X + Point2FinalV1.X),0.5 * (Point1FinalV1.Y + Point2FinalV1.Y),0.5 * (Point1FinalV1.Z + Point2FinalV1.Z));
            // These are the midpoints of each bevel face, between its corner on the root-opening
            // plane and its point at depth y. They centre the angled cuts.
            Point cutpointv3 = new Point(0.5 * (Point1FinalV1.X + lineV2.X),0.5 * (Point1FinalV1.Y + lineV2.Y),0.5 * (Point1FinalV1.Z + lineV2.Z));
            Point cutpointv4 = new Point(0.5 * (lineV3.X + Point2FinalV1.X),0.5 * (lineV3.Y + Point2FinalV1.Y),0.5 * (lineV3.Z + Point2FinalV1.Z));

            // Point diff catches the change in position of the weld before and after the cut
            // Point diff helps keep the weld in the correct place because the weld cut is not a straight
            // cut.
            Vector pointdiff = new Vector(cutpointv2 - edgeMidpoint);
            Vector pointdiff2 = new Vector(cutpointv3 - edgeMidpoint);
            Vector pointdiff3 = new Vector(cutpointv4 - edgeMidpoint);
            Vector pointdiff4 = new Vector(lineV2 - edgeMidpoint);

            // Adjusts the weld bot point, top point and midpoint by the pointdiffs
            LineSegment diffline1 = new LineSegment(edgeseg.Point1 + pointdiff, edgeseg.Point2 + pointdiff);
            LineSegment diffline2 = new LineSegment(edgeseg.Point1 + pointdiff2, edgeseg.Point2 + pointdiff2);
            LineSegment diffline3 = new LineSegment(edgeseg.Point1 + pointdiff3, edgeseg.Point2 + pointdiff3);
            LineSegment diffline4 = new LineSegment(edgeseg.Point1 + pointdiff4, edgeseg.Point2 + pointdiff4);

            // Cuts the weld on the beam or column
            VelnotoConnUtils.CutPart(plate, diffline1, -1 * surfaceNormal, Math.Max(dRootFace, dRootOpening + plateThickness * Math.Abs(Math.Sin(dSkew))), 2);
            VelnotoConnUtils.CutPart(plate, diffline2, planeNormalV2, plateThickness / dSkewAngleSin, 2);
            VelnotoConnUtils.CutPart(plate, diffline3, planeNormalV3, plateThickness / dSkewAngleSin, 2);

            // The returned segment is the edge translated to lineV2, the point at depth y on the
            // first plate face.
            return diffline4;
        }

        /// <summary>
        /// Prepares a single-sided CJP groove in one of three ways chosen by sRootFaceCutoff and
        /// dRootFace, and returns the weld segment. Each branch throws only when the skew exceeds
        /// 88.2° in the positive direction, so negative skews are not limited here.
        /// </summary>
        public LineSegment PrepCJPWeld(ModelObject plate, LineSegment edgeseg, Vector objectNormal, Vector surfaceNormal, double plateThickness, 
            LineSegment plateCenterEdge = null)
        {
            LineSegment returnPolygonSeg = null;


            // beveled with a root face: a root-face cut first, then a groove cut whose direction
            // comes from groove_angle_1.
            if (sRootFaceCutoff == "beveled" && dRootFace > 0)
            {
                // Setup Geometry
                double dSkew = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (dSkew > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld! Skew angle is too large for weld.id = " + iId + ".");
                }

                double adjustedRootThickness = plateThickness / Math.Cos(dSkew);

                Point v1 = Util.Midpoint(edgeseg);

                GeometricPlane planeV2 = new GeometricPlane(v1 + (dRootOpening * surfaceNormal), surfaceNormal);

                // biv1 runs along the edge. biv2 lies in the plate across the edge. biv3 lies in
                // the surface across the edge, and is the direction the root face is measured
                // along.
                Vector biv1 = surfaceNormal.Cross(objectNormal);
                Vector biv2 = objectNormal.Cross(biv1).GetNormal();
                Vector biv3 = biv1.Cross(surfaceNormal).GetNormal();

                Line line1 = new Line(edgeseg.Point1, biv2);
                Line line2 = new Line(edgeseg.Point2, biv2);

                // Gets the 3 points made off of the cut 
                // The bot point, the top point, and the midpoint of the bot and top point 
                Point v2 = Intersection.LineToPlane(line1, planeV2);
                Point v3 = Intersection.LineToPlane(line2, planeV2);
                // The cut line sits half a root face along biv3 from the root-opening points.
                // Cutting dRootFace deep along the negative surface normal removes the root-face
                // block.
                LineSegment cutLine = new LineSegment(v2 + 0.5 * dRootFace * biv3, v3 + 0.5 * dRootFace * biv3);
                VelnotoConnUtils.CutPart(plate, cutLine, surfaceNormal * -1, dRootFace, 0);

                Point v4 = v2 + (dRootFace * biv3);
                Point v5 = v3 + (dRootFace * biv3);

                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                double dSkewAngleSin = Math.Sin(dSkewAngle);
                double dSkewAngleCos = Math.Cos(dSkewAngle);
                // biplanev1 tilts biv3 toward the surface normal by the groove angle. biplanev2 is
                // at right angles to it within the same section plane. At 45°, biplanev1 has equal
                // parts of the surface normal and biv3.
                Vector biplanev1 = new Vector((Point)(dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * biv3));
                Vector biplanev2 = new Vector((Point)(-dSkewAngleCos * surfaceNormal) + (Point)(dSkewAngleSin * biv3));

                GeometricPlane planeV3 = new GeometricPlane(v1 + (0.5 * plateThickness * objectNormal), objectNormal);

                Line line3 = new Line(v4, biplanev1);
                Line line4 = new Line(v5, biplanev1);

                // Getting the point the line intersects with
                LineSegment diffLine = new LineSegment(Intersection.LineToPlane(line3, planeV3), Intersection.LineToPlane(line4, planeV3));

                double adjustedRootThickness2 = 2 * adjustedRootThickness;

                // The groove cut runs along biplanev2 for twice the skew-adjusted thickness, from
                // a line on the plate's mid-thickness plane.
                VelnotoConnUtils.CutPart(plate, diffLine, biplanev2, adjustedRootThickness2, 0);

                GeometricPlane planeV4 = new GeometricPlane(v1, objectNormal);
                Point p6 = Intersection.LineToPlane(line3, planeV4);
                Point p7 = Intersection.LineToPlane(line4, planeV4);
                // The weld segment is where the groove lines starting at the root-face corners
                // meet the edge's own face plane.
                returnPolygonSeg = new LineSegment(p6, p7);

            }
            else if (sRootFaceCutoff == "square" && dRootFace > 0)
            {
                double dSkew = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (dSkew > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld! Skew angle is too large for weld.id = " + iId + ".");
                }

                double adjustedRootThickness = plateThickness / Math.Cos(dSkew);

                double dRootFaceLength = 2 * adjustedRootThickness;

                Point v1 = Util.Midpoint(edgeseg);

                GeometricPlane planeV2 = new GeometricPlane(v1 + (dRootOpening * surfaceNormal), surfaceNormal);

                Vector biv1 = surfaceNormal.Cross(objectNormal);
                Vector biv2 = objectNormal.Cross(biv1).GetNormal();
                Vector biv3 = biv1.Cross(surfaceNormal).GetNormal();

                Line line1 = new Line(edgeseg.Point1, biv2);
                Line line2 = new Line(edgeseg.Point2, biv2);

                // Gets the 3 points made off of the cut 
                // The bot point, the top point, and the midpoint of the bot and top point 
                Point v2 = Intersection.LineToPlane(line1, planeV2);
                Point v3 = Intersection.LineToPlane(line2, planeV2);
                LineSegment cutLine = new LineSegment(v2 + 0.5 * dRootFace * objectNormal, v3 + 0.5 * dRootFace * objectNormal);
                

                Point v4 = v2 + (dRootFace * objectNormal);
                Point v5 = v3 + (dRootFace * objectNormal);

                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                // On an unskewed joint whose side 1 angle is zero, side 2's groove angle is used
                // instead. For example, groove angles 0 and 45 with zero skew give a 45° bevel.
                if (Math.Round(dSkew, 2) == 0 && dSkewAngle == 0 && dGrooveAngle2 != 0)
                {
                    dSkewAngle = dGrooveAngle2 * Math.PI / 180;
                }
                double dSkewAngleSin = Math.Sin(dSkewAngle);
                double dSkewAngleCos = Math.Cos(dSkewAngle);
                Vector biplanev1 = new Vector((Point)(dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * biv3));
                Vector biplanev2 = new Vector((Point)(-dSkewAngleCos * surfaceNormal) + (Point)(dSkewAngleSin * biv3));

                GeometricPlane planeV3 = new GeometricPlane(v1 + (0.5 * plateThickness * objectNormal), objectNormal);

                Line line3 = new Line(v4, biplanev1);
                Line line4 = new Line(v5, biplanev1);

                // Getting the point the line intersects with
                LineSegment diffLine = new LineSegment(Intersection.LineToPlane(line3, planeV3), Intersection.LineToPlane(line4, planeV3));

                VelnotoConnUtils.CutPartCJP(plate, diffLine, biplanev2, dRootFaceLength, 0);
                // The root-face cut along the negative of biv2 is skipped when the groove
                // direction is already parallel to it, where it would repeat the groove cut.
                if (!Parallel.VectorToVector(biplanev2, biv2 * -1))
                {
                    VelnotoConnUtils.CutPart(plate, cutLine, biv2 * -1, dRootFace, 0);
                }

                GeometricPlane planeV4 = new GeometricPlane(v1, objectNormal);
                Point p6 = Intersection.LineToPlane(line3, planeV4);
                Point p7 = Intersection.LineToPlane(line4, planeV4);
                returnPolygonSeg = new LineSegment(p6, p7);
            }
            else // square weld without root face
            {
                double dSkew = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (dSkew > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld! Skew angle is too large for weld.id = " + iId + ".");
                }
                double adjustedRootThickness = plateThickness / Math.Cos(dSkew);

                double adjustedRootThickness2 = 2 * adjustedRootThickness;

                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                if (Math.Round(dSkew, 2) == 0 && dSkewAngle == 0 && dGrooveAngle2 != 0)
                {
                    dSkewAngle = dGrooveAngle2 * Math.PI / 180;
                }

                // weld midpoint
                Point edgeMidpoint = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);

                
                GeometricPlane edgemidpointplus = new GeometricPlane(edgeMidpoint + (dRootOpening * surfaceNormal), surfaceNormal);
                Vector biv1 = objectNormal.Cross(surfaceNormal);
                Vector biv2 = biv1.Cross(objectNormal);
                // root opening times the tangent of the skew (the angle is found between the root plane and the surface)
                double rootdist = Math.Abs(dRootOpening * Math.Tan(dSkew));
                // Root distance subtracted by the plate thickness divided by 2 (for each distance of the plate from the weld)
                // This is so that it reaches to the center of the flange
                double eyballdist = 0.5 * (adjustedRootThickness - rootdist);

                // Direction vector along the path of the edge of the plate towards the weld
                Vector biv3 = surfaceNormal.Cross(biv1).GetNormal();
                LineSegment eyballveclinepointseg = new LineSegment(edgeseg.Point1 + (eyballdist * biv3) + (dRootOpening * surfaceNormal),
                    edgeseg.Point2 + (eyballdist * biv3) + (dRootOpening * surfaceNormal));

                // The clearance cut goes along the negative surface normal, by the adjusted
                // thickness plus rootdist plus twenty plate-offset tolerances.
                VelnotoConnUtils.CutPart(plate, eyballveclinepointseg, -1 * surfaceNormal,
                        adjustedRootThickness + rootdist + 20 * Constants.PLATE_OFFSET_TOLERANCE, 0);

                // new points that cut the plate
                double firstPointAngle = dSkewAngle;
                double firstPointAngleSin = Math.Sin(firstPointAngle);
                double firstPointAngleCos = Math.Cos(firstPointAngle);
                // cutpointv1 is the root corner at the root-opening plane. The cut line from it,
                // along biplanev2, meets the plate's far face at cutpointv2, and its length
                // centres the bevel cut.
                Point cutpointv1 = Intersection.LineToPlane(new Line(edgeMidpoint, biv2), edgemidpointplus);
                // The direction of the cut after they've been adjusted to the skew
                Vector biplanev1 = new Vector((Point)(-firstPointAngleCos * surfaceNormal) + (Point)(firstPointAngleSin * biv3));
                Vector biplanev2 = biv1.Cross(biplanev1).GetNormal();

                Line cutLine1 = new Line(cutpointv1, biplanev2);

                GeometricPlane planeThickness = new GeometricPlane(edgeMidpoint + (objectNormal * plateThickness), objectNormal);

                Point cutpointv2 = Intersection.LineToPlane(cutLine1, planeThickness);
                double cutLength = Distance.PointToPoint(cutpointv2, cutpointv1);

                // pointdiff moves the edge to the middle of the bevel face, where the cut line is
                // placed. pointdiff2 moves it to the far-face point, which gives the returned weld
                // segment.
                Vector pointdiff = new Vector(cutpointv1 + (0.5 * cutLength * biplanev2) - edgeMidpoint);
                Vector pointdiff2 = new Vector(cutpointv2 - edgeMidpoint);

                LineSegment diffLine = new LineSegment(edgeseg.Point1 + pointdiff, edgeseg.Point2 + pointdiff);

                // With a centre edge given, the cut depth becomes at least the farther centre-edge
                // point's distance from the bevel plane, plus half the plate thickness projected
                // onto the bevel normal, plus one tolerance.
                if (plateCenterEdge != null)
                {
                    GeometricPlane mainPlus = new GeometricPlane(diffLine.Point1, biplanev1);
                    double distanceToCutCenterOfPlate = Math.Max(
                        Distance.PointToPlane(plateCenterEdge.Point1, mainPlus),
                        Distance.PointToPlane(plateCenterEdge.Point2, mainPlus));
                    double distanceToCutEdgeOfPlate = Math.Abs(Math.Cos(biplanev1.GetAngleBetween(objectNormal)) * plateThickness * 0.5) + Constants.PLATE_OFFSET_TOLERANCE;
                    distanceToCutCenterOfPlate += distanceToCutEdgeOfPlate;
                    adjustedRootThickness2 = Math.Max(adjustedRootThickness2, distanceToCutCenterOfPlate);
                }
                // Beams are cut with CutPartCJP. Any other part type uses CutPart.
                if (plate is Beam)
                {
                    VelnotoConnUtils.CutPartCJP(plate, diffLine, biplanev1, adjustedRootThickness2, 0);
                }
                else
                {
                    VelnotoConnUtils.CutPart(plate, diffLine, biplanev1, adjustedRootThickness2, 0);
                }

                Vector finishedv1 = biv2;

                if (biv2.GetAngleBetween(finishedv1) > Math.PI / 2)
                    returnPolygonSeg = new LineSegment(edgeseg.Point1, edgeseg.Point2);
                else
                    returnPolygonSeg = new LineSegment(edgeseg.Point1 + (Point)pointdiff2, edgeseg.Point2 + (Point)pointdiff2);
            }

            return returnPolygonSeg;
        }

        /// <summary>
        /// Cuts the plate for a fillet and returns nothing, so callers weld along the original
        /// edge. beveled cuts a bevel through the mid-thickness line, and on a skewed joint with an
        /// obtuse-side cutoff it adds a square cut before the bevel. Every other value cuts the
        /// edge square.
        /// </summary>
        public void PrepFilletWeld(ModelObject plate, LineSegment edgeseg, Vector objectNormal, GeometricPlane surface, double plateThickness)
        {
            if (sRootFaceCutoff == "beveled")
            {
                Vector biveccutplaneleg1 = objectNormal.Cross(surface.Normal);
                Vector biveccutplaneleg2 = objectNormal.Cross(biveccutplaneleg1);

                // The edge is moved to mid-thickness of the plate. Lines from both ends along
                // biveccutplaneleg2 then meet the surface and give the bevel's line.
                LineSegment thicknesseg = new LineSegment(edgeseg.Point1 + (plateThickness * 0.5 * objectNormal), edgeseg.Point2 + (plateThickness * 0.5 * objectNormal));

                // lines from both points of the thickness line to the cutting plane
                Line linefrompoint1 = new Line(thicknesseg.Point1, biveccutplaneleg2);
                Line linefrompoint2 = new Line(thicknesseg.Point2, biveccutplaneleg2);

                LineSegment bevvecline = new LineSegment(Intersection.LineToPlane(linefrompoint1, surface),
                    Intersection.LineToPlane(linefrompoint2, surface));


                // The bevel depth is twice the distance from the edge's first point to the bevel
                // line's first point.
                double length = Distance.PointToPoint(edgeseg.Point1, bevvecline.Point1) * 2;

                // cut flange/column with bevel
                VelnotoConnUtils.CutBevPart(plate, bevvecline, surface.Normal * -1, length, 2);

                // The extra square cut happens only when the normals are off perpendicular by more
                // than the skew tolerance and obtuse_side_cutoff is positive. Its relDist is 3.175
                // · length / thickness: length 30 and thickness 20 give 4.7625.
                if (Math.Abs(objectNormal.GetAngleBetween(surface.Normal) - Math.PI / 2) > Constants.BEAMS_SKEWED_ANGLE_TOLERANCE && this.dObtuseSide > 0)
                {
                    double relDist = 3.175 * length / plateThickness;

                    Point middleWeldEdge = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);

                    Vector vecOfPlateIntersection = new Vector(bevvecline.Point1 - edgeseg.Point1) * 2;

                    VelnotoConnUtils.SquareBeforeBevel(plate, -1 * biveccutplaneleg2, bevvecline, objectNormal, middleWeldEdge, vecOfPlateIntersection, relDist, 0);
                }
            }
            else // square weld without root face
            {
                Vector biveccutplaneleg1 = objectNormal.Cross(surface.Normal);
                Vector biveccutplaneleg2 = objectNormal.Cross(biveccutplaneleg1);

                LineSegment thicknesseg = new LineSegment(edgeseg.Point1 + (plateThickness * 0.5 * objectNormal), edgeseg.Point2 + (plateThickness * 0.5 * objectNormal));

                // The square branch cuts the full plate thickness along biveccutplaneleg2, from
                // the mid-thickness line.
                VelnotoConnUtils.CutPart(plate, thicknesseg, biveccutplaneleg2, plateThickness, 2);
            }

        }

        /// <summary>
        /// Prepares a single-sided PJP groove and returns the segment the weld should follow,
        /// translated to where the groove meets the plate's far face. The cases are beveled, square
        /// with a root face, or neither, and each throws when the positive skew exceeds 88.2°.
        /// </summary>
        public LineSegment PrepPJPFilletWeld( ModelObject plate, LineSegment edgeseg, Vector objectNormal, Vector surfaceNormal, double plateThickness )
        {
            LineSegment cutPolygonLineSeg = null;
            // beveled is accepted even with a zero root face. In that case v2 equals v1 and the
            // groove starts at the edge midpoint.
            if (sRootFaceCutoff == "beveled")
            {
                // Setup Geometry
                Vector beiveccutplaneleg1 = objectNormal.Cross(surfaceNormal);
                Vector beivec = surfaceNormal.Cross(beiveccutplaneleg1).GetNormal();

                // 90 degrees - (weld angle as radians)
                double angle = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (angle > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP', skew angle is too large for weld.id = " + this.iId + ".");
                }

                double adjustedRootThickness = plateThickness / Math.Cos(angle);

                // First a clearance cut: a slab as deep as the skew-adjusted thickness, taken
                // along the negative surface normal from a line half that thickness along beivec.
                LineSegment thickplateleft = new LineSegment(edgeseg.Point1 + (adjustedRootThickness * 0.5 * beivec), edgeseg.Point2 + (adjustedRootThickness * 0.5 * beivec));

                VelnotoConnUtils.CutPart(plate, thickplateleft, new Vector((Point)(-1 * surfaceNormal)), adjustedRootThickness, 2);

                // Beveled point
                Point v1 = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);
                Point v2 = v1 + dRootFace * beivec;


                // Constants
                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                double dSkewAngleSin = Math.Sin(dSkewAngle);
                double dSkewAngleCos = Math.Cos(dSkewAngle);
                // biv2planev1 is the groove face direction, beivec tilted toward the surface
                // normal by groove_angle_1. biv2planev2 is at right angles to it and is the cut
                // direction.
                Vector biv2planev1 = new Vector((Point)(dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * beivec));
                Vector biv2planev2 = new Vector((Point)(-dSkewAngleCos * surfaceNormal) + (Point)(dSkewAngleSin * beivec));


                Line line1 = new Line(v2, biv2planev1);
                GeometricPlane plane2 = new GeometricPlane(v1 + (objectNormal * plateThickness), objectNormal);

                // Inersection points
                Point V3 = Intersection.LineToPlane(line1, plane2);

                // Diff between original edge pnts
                Vector pnt1diff = new Vector(new Point((v2.X + V3.X) * 0.5, (v2.Y + V3.Y) * 0.5, (v2.Z + V3.Z) * 0.5) - v1);
                Vector pnt2diff = new Vector(V3 - v1);

                LineSegment edgepts = new LineSegment(edgeseg.Point1 + pnt1diff, edgeseg.Point2 + pnt1diff);

                cutPolygonLineSeg = new LineSegment(edgeseg.Point1 + pnt2diff, edgeseg.Point2 + pnt2diff);

                // Point of the new polygon

                double adjustedRootThickness1 = Math.Max(Distance.PointToPoint(v2, V3), adjustedRootThickness - dRootFace);

                VelnotoConnUtils.CutPart(plate, edgepts, biv2planev2, adjustedRootThickness1, 2);
            }
            else if (sRootFaceCutoff == "square" && dRootFace > 0)
            {
                Vector veccutplaneleg1 = objectNormal.Cross(surfaceNormal);
                Vector veccutplaneleg2 = objectNormal.Cross(veccutplaneleg1).GetNormal();
                Vector veccutplaneleg3 = surfaceNormal.Cross(veccutplaneleg1).GetNormal();

                // A cut plane is inserted at the edge's first point before the skew check, so it
                // remains even when the check then throws.
                CutPlane cutPlane = new CutPlane();
                cutPlane.Father = plate;
                cutPlane.Plane.Origin = edgeseg.Point1;
                cutPlane.Plane.AxisX = veccutplaneleg3;
                cutPlane.Plane.AxisY = veccutplaneleg1;
                cutPlane.Insert();

                // 90 degrees - (weld angle as radians)
                double angle = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (angle > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP', skew angle is too large for weld.id = " + this.iId + ".");
                }

                // Despite its name, this is an angle in radians: the gap between 90° minus
                // groove_angle_1 and the angle between the normals. It picks the last argument of
                // the following CutPart call.
                double rootFaceThickness = Math.Abs((90 - dGrooveAngle1) * Math.PI / 180 - objectNormal.GetAngleBetween(surfaceNormal));

                LineSegment thickplateleft = new LineSegment(edgeseg.Point1 + dRootFace * 0.5 * objectNormal, edgeseg.Point2 + dRootFace * 0.5 * objectNormal);

                double weldratio = 0.35;
                double cutAngle;
                // Above 0.35 the value is 2. Below 0.35 / (thickness − rootFace/2) it is
                // 2·thickness − rootFace. Otherwise it is 2 · 0.35 / angle. With thickness 20,
                // root face 4 and angle 0.1, the bounds are 0.35 and about 0.0194, giving 7.
                if (rootFaceThickness > weldratio / 1)
                {
                    cutAngle = 2;
                }
                else if (rootFaceThickness < weldratio / (plateThickness - 0.5 * dRootFace))
                {
                    cutAngle = 2 * plateThickness - dRootFace;
                }
                else
                {
                    cutAngle = 2 * (weldratio / rootFaceThickness);
                }

                VelnotoConnUtils.CutPart(plate, thickplateleft, veccutplaneleg2, dRootFace, cutAngle);

                // Beveled point
                Point v1 = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);
                Point v2 = v1 + dRootFace * objectNormal;

                // Constants
                double offsety = (plateThickness + dRootFace) / Math.Cos(angle);
                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                double dSkewAngleSin = Math.Sin(dSkewAngle);
                double dSkewAngleCos = Math.Cos(dSkewAngle);
                Vector biv2planev1 = new Vector((Point)(dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * veccutplaneleg3));
                Vector biv2planev2 = new Vector((Point)(-dSkewAngleCos * surfaceNormal) + (Point)(dSkewAngleSin * veccutplaneleg3));


                Line line1 = new Line(v2, biv2planev1);
                GeometricPlane plane2 = new GeometricPlane(v1 + (objectNormal * plateThickness), objectNormal);

                // Inersection points
                Point V3 = Intersection.LineToPlane(line1, plane2);

                // Diff between original edge pnts
                Vector pnt1diff = new Vector(new Point((v2.X + V3.X) * 0.5, (v2.Y + V3.Y) * 0.5, (v2.Z + V3.Z) * 0.5) - v1);
                Vector pnt2diff = new Vector(V3 - v1);

                LineSegment edgepts = new LineSegment(edgeseg.Point1 + pnt1diff, edgeseg.Point2 + pnt1diff);

                cutPolygonLineSeg = new LineSegment(edgeseg.Point1 + pnt2diff, edgeseg.Point2 + pnt2diff);

                // Point of the new polygon
                double adjustedRootThickness1 = Math.Max(Distance.PointToPoint(v2, V3), offsety);

                VelnotoConnUtils.CutPart(plate, edgepts, biv2planev2, adjustedRootThickness1, 2);
            }
            else // square weld without root face
            {
                Vector veccutplaneleg1 = objectNormal.Cross(surfaceNormal);
                Vector veccutplaneleg3 = surfaceNormal.Cross(veccutplaneleg1).GetNormal();

                // 90 degrees - (weld angle as radians)
                double angle = objectNormal.GetAngleBetween(surfaceNormal) - Math.PI / 2;
                if (angle > 88.2 / 180 * Math.PI)
                {
                    throw new Exception("Invalid weld with sWeldType1 = 'FILLET' and sWeldType2 = 'PJP', skew angle is too large for weld.id = " + this.iId + ".");
                }

                double adjustedRootThickness = plateThickness / Math.Cos(angle);

                // Beveled point
                Point v1 = new Point((edgeseg.Point1.X + edgeseg.Point2.X) * 0.5, (edgeseg.Point1.Y + edgeseg.Point2.Y) * 0.5, (edgeseg.Point1.Z + edgeseg.Point2.Z) * 0.5);
                
                // Constants
                double dSkewAngle = dGrooveAngle1 * Math.PI / 180;
                double dSkewAngleSin = Math.Sin(dSkewAngle);
                double dSkewAngleCos = Math.Cos(dSkewAngle);
                Vector biv2planev1 = new Vector((Point)(dSkewAngleSin * surfaceNormal) + (Point)(dSkewAngleCos * veccutplaneleg3));
                Vector biv2planev2 = new Vector((Point)(-dSkewAngleCos * surfaceNormal) + (Point)(dSkewAngleSin * veccutplaneleg3));


                Line line1 = new Line(v1, biv2planev1);
                GeometricPlane plane2 = new GeometricPlane(v1 + (objectNormal * plateThickness), objectNormal);

                // Inersection points
                Point V3 = Intersection.LineToPlane(line1, plane2);

                // Diff between original edge pnts
                Vector pnt1diff = new Vector(new Point((v1.X + V3.X) * 0.5, (v1.Y + V3.Y) * 0.5, (v1.Z + V3.Z) * 0.5) - v1);
                Vector pnt2diff = new Vector(V3 - v1);

                LineSegment edgepts = new LineSegment(edgeseg.Point1 + pnt1diff, edgeseg.Point2 + pnt1diff);

                // Point of the new polygon
                double adjustedRootThickness1 = Math.Max(Distance.PointToPoint(v1, V3), adjustedRootThickness);

                VelnotoConnUtils.CutPart(plate, edgepts, biv2planev2, adjustedRootThickness1, 2);

                // Gets vector piece to cut here

                Vector veccutplaneleg1second = veccutplaneleg3;

                // On a skewed joint with a positive obtuse-side cutoff, a square cut goes before
                // the bevel with relDist = 3.175 · groove-face length / thickness, and the
                // reference direction becomes the groove face vector V3 − v1.
                if (Math.Abs(angle) > Constants.BEAMS_SKEWED_ANGLE_TOLERANCE && dObtuseSide > 0)
                {
                    double wDist = Distance.PointToPoint(v1, V3);

                    double relDist = 3.175 * wDist / plateThickness;

                    veccutplaneleg1second = new Vector(V3 - v1);

                    VelnotoConnUtils.SquareBeforeBevel(plate, veccutplaneleg3, edgepts, objectNormal, v1, veccutplaneleg1second, relDist, 0);
                }

                // When the reference direction points more than 90° away from the surface-plane
                // cross direction, the untranslated edge is returned. Otherwise the edge is
                // shifted to the far-face point V3.
                if (veccutplaneleg3.GetAngleBetween(veccutplaneleg1second) > Math.PI / 2)
                    cutPolygonLineSeg = new LineSegment(edgeseg.Point1, edgeseg.Point2);
                else
                    cutPolygonLineSeg = new LineSegment(edgeseg.Point1 + (Point)pnt2diff, edgeseg.Point2 + (Point)pnt2diff);
            }

            return cutPolygonLineSeg;
        }

        /// <summary>
        /// Blanks side 2's type, size, effective size and angle. The second supplementary symbol
        /// and shopweld2 are kept, so later calls take the blank-side-2 branches, where that symbol
        /// still selects PLUG, BEVEL_BACKING or none.
        /// </summary>
        public void ClearSecondWeld()
        {
            this.sWeldType2 = string.Empty;
            this.dSize2 = 0;
            this.dEffectiveSize2 = 0;
            this.dGrooveAngle2 = 0;
        }
    }
}
