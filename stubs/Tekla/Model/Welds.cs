// Stand-in for Tekla Structures' Open API (Tekla.Structures.Model): welds between parts.
using System.Collections;
using System.Linq;
using Tekla.Structures.Geometry3d;

namespace Tekla.Structures.Model
{
    /// <summary>A weld joining a main and a secondary object; its settings are kept as given.</summary>
    public abstract class BaseWeld : ModelObject
    {
        public enum WeldTypeEnum
        {
            WELD_TYPE_NONE,
            WELD_TYPE_SQUARE_GROOVE_SQUARE_BUTT,
            WELD_TYPE_BEVEL_GROOVE_SINGLE_BEVEL_BUTT,
            WELD_TYPE_FILLET,
            WELD_TYPE_PLUG,
            WELD_TYPE_BEVEL_BACKING,
        }

        public enum WeldContourEnum { WELD_CONTOUR_NONE }

        public enum WeldFinishEnum { WELD_FINISH_NONE }

        public enum WeldElectrodeClassificationEnum
        {
            WELD_ELECTRODE_CLASSIFICATION_NONE,
            WELD_ELECTRODE_CLASSIFICATION_E60XX,
            WELD_ELECTRODE_CLASSIFICATION_E70XX,
            WELD_ELECTRODE_CLASSIFICATION_E80XX,
            WELD_ELECTRODE_CLASSIFICATION_E90XX,
        }

        public ModelObject MainObject { get; set; }

        public ModelObject SecondaryObject { get; set; }

        public bool ShopWeld { get; set; }

        public bool AroundWeld { get; set; }

        public WeldTypeEnum TypeAbove { get; set; }

        public WeldTypeEnum TypeBelow { get; set; }

        public double SizeAbove { get; set; }

        public double SizeBelow { get; set; }

        public double AngleAbove { get; set; }

        public double AngleBelow { get; set; }

        public WeldContourEnum ContourAbove { get; set; }

        public WeldContourEnum ContourBelow { get; set; }

        public WeldFinishEnum FinishAbove { get; set; }

        public WeldFinishEnum FinishBelow { get; set; }

        public double LengthAbove { get; set; }

        public double LengthBelow { get; set; }

        public double PitchAbove { get; set; }

        public double PitchBelow { get; set; }

        public string PrefixAboveLine { get; set; } = string.Empty;

        public string PrefixBelowLine { get; set; } = string.Empty;

        public double RootFaceAbove { get; set; }

        public double RootFaceBelow { get; set; }

        public double RootOpeningAbove { get; set; }

        public double RootOpeningBelow { get; set; }

        public double EffectiveThroatAbove { get; set; }

        public double EffectiveThroatBelow { get; set; }

        public WeldElectrodeClassificationEnum ElectrodeClassification { get; set; }

        public double ElectrodeStrength { get; set; }

        public double ElectrodeCoefficient { get; set; }

        public string ReferenceText { get; set; } = string.Empty;

        internal override bool CanInsert() => MainObject?.Stored != null && SecondaryObject?.Stored != null;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("@Main", MainObject?.Stored?.Id ?? 0);
            b.Set("@Secondary", SecondaryObject?.Stored?.Id ?? 0);
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            MainObject = ModelStore.Instantiate(b.Int("@Main"), wp);
            SecondaryObject = ModelStore.Instantiate(b.Int("@Secondary"), wp);
        }

        public enum WeldIntermittentTypeEnum { CONTINOUS, CHAIN_INTERMITTENT, STAGGERED_INTERMITTENT }

        public enum WeldPlacementTypeEnum { PLACEMENT_AUTO, PLACEMENT_MANUAL }

        public enum WeldPreparationTypeEnum { PREPARATION_NONE, PREPARATION_AUTO, PREPARATION_MAIN, PREPARATION_SECONDARY }

        public enum WeldProcessTypeEnum { WELD_PROCESS_NONE, WELD_PROCESS_SMAW, WELD_PROCESS_SAW, WELD_PROCESS_GMAW, WELD_PROCESS_FCAW }

        public WeldIntermittentTypeEnum IntermittentType { get; set; }

        public bool ConnectAssemblies { get; set; }

        public WeldPlacementTypeEnum Placement { get; set; }

        public WeldPreparationTypeEnum Preparation { get; set; }

        public WeldProcessTypeEnum ProcessType { get; set; }

        public int IncrementAmountAbove { get; set; }

        public int IncrementAmountBelow { get; set; }
    }

    /// <summary>A weld along the joint of its two parts, on the side given by Position.</summary>
    public class Weld : BaseWeld
    {
        public enum WeldPositionEnum
        {
            WELD_POSITION_PLUS_X,
            WELD_POSITION_MINUS_X,
            WELD_POSITION_PLUS_Y,
            WELD_POSITION_MINUS_Y,
        }

        public WeldPositionEnum Position { get; set; }
    }

    public class Polygon
    {
        public ArrayList Points { get; set; } = new ArrayList();
    }

    /// <summary>A weld along a polyline.</summary>
    public class PolygonWeld : BaseWeld
    {
        public Polygon Polygon { get; set; } = new Polygon();

        internal override bool CanInsert() => base.CanInsert() && Polygon.Points.Count >= 2;

        internal override void Save(Bag b, Frame wp)
        {
            base.Save(b, wp);
            b.Set("Polygon", string.Join(";", Polygon.Points.Cast<Point>().Select(p => wp.ToGlobal(p).ToString())));
        }

        internal override void Load(Bag b, Frame wp)
        {
            base.Load(b, wp);
            Polygon = new Polygon();
            foreach (var p in (b.Get("Polygon") ?? "").Split(new[] { ';' }, System.StringSplitOptions.RemoveEmptyEntries))
                Polygon.Points.Add(wp.ToLocal(V3.Parse(p)));
        }
    }
}
