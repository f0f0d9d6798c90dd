/*
 * Declares a Tekla Structures connection plugin and the attribute set it receives. Tekla fills a
 * StructuresData object from the attribute names given in each StructuresField. The GarleRix
 * constructor receives that object and keeps it, together with a Model handle, in readonly fields
 * for the plugin's later calls.
 */
namespace Velnoto
{
  #region StructuresData

  public class StructuresData
  {
    /// <summary>
    /// Attributes are matched by the key in StructuresField, not by the C# field name; for example
    /// qnectversion is bound through the key VelnotoVersion.
    /// </summary>
    [Tekla.Structures.Plugins.StructuresField("JobId")]
    public int jobid;

    [Tekla.Structures.Plugins.StructuresField("SessionId")]
    public int sessionid;

    [Tekla.Structures.Plugins.StructuresField("ConnId")]
    public string connid;

    [Tekla.Structures.Plugins.StructuresField("ConnType")]
    public string type;

    [Tekla.Structures.Plugins.StructuresField("VelnotoUrl")]
    public string velnoto_url;
    
    [Tekla.Structures.Plugins.StructuresField("Reason")]
    public string reason;

    [Tekla.Structures.Plugins.StructuresField("Username")]
    public string username;

    [Tekla.Structures.Plugins.StructuresField("VelnotoVersion")]
    public string qnectversion;

    [Tekla.Structures.Plugins.StructuresField("MainBeam")]
    public string MainBeam;

    [Tekla.Structures.Plugins.StructuresField("SecondBeam")]
    public string SecondBeam;
  }

  #endregion

  #region Component Definition
  /// <summary>
  /// SECONDARYTYPE_ONE makes the connection take one secondary part besides the main part, with
  /// direction taken from global Z and position from the collision plane.
  /// </summary>
  [Tekla.Structures.Plugins.Plugin("GarleRix")]
  [Tekla.Structures.Plugins.PluginUserInterface("GarleRix")]
  [Tekla.Structures.Plugins.SecondaryType(Tekla.Structures.Plugins.ConnectionBase.SecondaryType.SECONDARYTYPE_ONE)]
  [Tekla.Structures.Plugins.AutoDirectionType(Tekla.Structures.AutoDirectionTypeEnum.AUTODIR_GLOBAL_Z)]
  [Tekla.Structures.Plugins.PositionType(Tekla.Structures.PositionTypeEnum.COLLISION_PLANE)]
  public class GarleRix : Tekla.Structures.Plugins.ConnectionBase
  {
    private readonly Tekla.Structures.Model.Model model;
    private readonly StructuresData data;

    public GarleRix(StructuresData data)
    {
      // A new Model instance is the handle to the model currently open in Tekla.
      model = new Tekla.Structures.Model.Model();
      // Get attributes
      this.data = data;
    }

    public override bool Run()
    {
      return false;
    }
  }
  #endregion
}
