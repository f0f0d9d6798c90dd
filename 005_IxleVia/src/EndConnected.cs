/*
 * Decides whether a chosen end of a beam is tied to other model objects, and resets or reads
 * values stored per end as user properties. An end is named by CODE, either "CONN_CODE_END1" or
 * "CONN_CODE_END2". DetEndConnected compares connection and seam origins with the two ends. The
 * weld and bolt checks step from the beam to the part it touches, then to each third part welded
 * or bolted to that part. CHECKIFTRUE judges each third part by name and profile, and calls
 * checkifclose to measure its distance to the chosen end. GetConnType joins DetEndConnected with
 * stored properties and the GUID lists on an Export to give one integer per end.
 */
using System;
using System.Collections;
using Tekla.Structures;
using Tekla.Structures.Model;
using Tekla.Structures.Geometry3d;
using Tekla.Structures.Model.UI;

namespace IxleVia
{
  public class EndConnected
  {
    // Method that checks if the start/end of a part is connected
    public static short DetEndConnected(Beam Piece, string CODE)
    {
      Piece.Select();

      int pres = -1;
      // A zero read here skips the component scan; a failed read falls through to the scan.
      if (Piece.GetReportProperty("HAS_CONNECTIONS", ref pres))
        if (pres == 0)
          return 0;

      ModelObjectEnumerator componentArray = Piece.GetComponents();
      foreach (ModelObject obj in componentArray)
      {
        if (obj is Connection || obj is Seam)
        {
          ArrayList subptArray = new ArrayList();
          CoordinateSystem connCS = new CoordinateSystem();
          if (obj is Connection)
          {
            Connection conn = obj as Connection;
            subptArray = conn.GetSecondaryObjects();
            connCS = conn.GetCoordinateSystem();
          }
          else
          {
            Seam seam = obj as Seam;
            subptArray = seam.GetSecondaryObjects();
            connCS = seam.GetCoordinateSystem();
          }

          foreach (object o in subptArray)
          {
            if (o is Beam)
            {
              Beam obtn = o as Beam;
              if (Piece.Equals(obtn))
              {
                CoordinateSystem pieceCS = Piece.GetCoordinateSystem();
                // The component origin is compared with the part origin (dS) and with the origin
                // shifted by AxisX (dE); ties go to end 1. Example: origin (0,0,0), AxisX
                // (6000,0,0), component origin (5900,0,0) give dS 5900 and dE 100, so the
                // component is at end 2.
                double dS = Distance.PointToPoint(pieceCS.Origin, connCS.Origin);
                double dE = Distance.PointToPoint(pieceCS.Origin + pieceCS.AxisX, connCS.Origin);
                if (dS <= dE)
                {
                  // A component at the other end does not stop the search; the loop moves on to
                  // the next secondary object.
                  if (CODE != "CONN_CODE_END1")
                    continue;
                  else
                    return 1;
                }
                else
                {
                  if (CODE != "CONN_CODE_END2")
                    continue;
                  else
                    return 1;
                }
              }
            }
          }
        }
      }

      return 0;
    }
    // method to check if weld tied to the part
    public static bool DetWeldConnected(Weld weld, Beam Piece, string CODE)
    {
      int mainid = weld.MainObject.Identifier.ID;
      int secid = weld.SecondaryObject.Identifier.ID;

      // The non-short-circuit OR runs the block unless both weld ends are Piece; the main object
      // is inspected when it is not Piece, otherwise the secondary one.
      if (!(mainid == Piece.Identifier.ID) | !(secid == Piece.Identifier.ID))
      {
        Beam part = new Beam();
        if (mainid != Piece.Identifier.ID)
        {
          part.Identifier.ID = mainid;
        }
        else
        {
          part.Identifier.ID = secid;
        }
        // Only the ID is set on the new Beam; Select loads the rest from the model before its
        // welds and bolts are listed.
        part.Select();
        ModelObjectEnumerator welds = part.GetWelds();
        ModelObjectEnumerator bolts = part.GetBolts();
        while (welds.MoveNext())
        {
          Weld weldx = new Weld();
          weldx.Identifier.ID = welds.Current.Identifier.ID;
          weldx.Select();
          int main = weldx.MainObject.Identifier.ID;
          int sec = weldx.SecondaryObject.Identifier.ID;
          // Piece, the inspected part and non-positive IDs are skipped, so only a third object
          // reaches CHECKIFTRUE.
          if (!(main == Piece.Identifier.ID) & !(main == part.Identifier.ID) & main > 0)
          {
            if (CHECKIFTRUE(main, part, Piece, CODE))
              return true;
          }
          if (!(sec == Piece.Identifier.ID) & !(sec == part.Identifier.ID) & sec > 0)
          {
            if (CHECKIFTRUE(sec, part, Piece, CODE))
              return true;
          }

        }
        while (bolts.MoveNext())
        {
          BoltArray bts = new BoltArray();
          bts.Identifier.ID = bolts.Current.Identifier.ID;
          bts.Select();
          int main = bts.PartToBeBolted.Identifier.ID;
          int sec = bts.PartToBoltTo.Identifier.ID;
          if (!(main == Piece.Identifier.ID) & !(main == part.Identifier.ID) & main > 0)
          {
            if (CHECKIFTRUE(main, part, Piece, CODE))
              return true;
          }
          if (!(sec == Piece.Identifier.ID) & !(sec == part.Identifier.ID) & sec > 0)
          {
            if (CHECKIFTRUE(sec, part, Piece, CODE))
              return true;
          }
        }
      }
      return false;
    }
    // Checks whether the bolt group's plane normal is aligned with the part's Y axis (bolts in the flange)
    public static bool DetBoltInFlange(BoltArray BA, Beam part)
    {
      CoordinateSystem coordBA = BA.GetCoordinateSystem();
      CoordinateSystem coordprt = part.GetCoordinateSystem();
      Vector coordBAV = coordBA.AxisX.Cross(coordBA.AxisY).GetNormal();
      Vector coordprtV = coordprt.AxisY.GetNormal();
      if (Math.Abs(coordBAV.Dot(coordprtV)) >= 0.9)
      {
        return true;
      }
      return false;
    }
    // method to check if weld and bolt tied to the part - bolt portion
    public static bool DetBoltConnected(BoltArray BA, Beam Piece, string CODE)
    {
      int mainid = BA.PartToBeBolted.Identifier.ID;
      int secid = BA.PartToBoltTo.Identifier.ID;

      if (!(mainid == Piece.Identifier.ID) | !(secid == Piece.Identifier.ID))
      {
        Beam part = new Beam();
        if (mainid != Piece.Identifier.ID)
        {
          part.Identifier.ID = mainid;
        }
        else
        {
          part.Identifier.ID = secid;
        }
        part.Select();
        ModelObjectEnumerator welds = part.GetWelds();
        ModelObjectEnumerator bolts = part.GetBolts();
        while (welds.MoveNext())
        {
          Weld weldx = new Weld();
          weldx.Identifier.ID = welds.Current.Identifier.ID;
          weldx.Select();
          int main = weldx.MainObject.Identifier.ID;
          int sec = weldx.SecondaryObject.Identifier.ID;
          if (!(main == Piece.Identifier.ID) & !(main == part.Identifier.ID) & main > 0)
          {
            if (CHECKIFTRUE(main, part, Piece, CODE))
              return true;
          }
          if (!(sec == Piece.Identifier.ID) & !(sec == part.Identifier.ID) & sec > 0)
          {
            if (CHECKIFTRUE(sec, part, Piece, CODE))
              return true;
          }

        }
        while (bolts.MoveNext())
        {
          BoltArray bts = new BoltArray();
          bts.Identifier.ID = bolts.Current.Identifier.ID;
          bts.Select();
          int main = bts.PartToBeBolted.Identifier.ID;
          int sec = bts.PartToBoltTo.Identifier.ID;
          if (!(main == Piece.Identifier.ID) & !(main == part.Identifier.ID) & main > 0)
          {
            if (CHECKIFTRUE(main, part, Piece, CODE))
              return true;
          }
          if (!(sec == Piece.Identifier.ID) & !(sec == part.Identifier.ID) & sec > 0)
          {
            if (CHECKIFTRUE(sec, part, Piece, CODE))
              return true;
          }
        }
      }
      return false;
    }
    // method to call profile part type
    public static bool CHECKIFTRUE(int id, Beam part, Beam Piece, string CODE)
    {
      // cases to check for welds and bolts to other parts
      // parttype = Column & close to end of beam
      // part = continuous beam & close to end of beam
      Beam mainx = new Beam();
      mainx.Identifier.ID = id;
      mainx.Select();

      bool COL = mainx.Name == "COLUMN" | mainx.Name == "POST" |
                 mainx.Name == "HANGER" | mainx.Name == "VERT" |
                 mainx.Name == "STUB" | mainx.Name == "END_PL" |
                 mainx.Name == "PLATE" | mainx.Name == "EMBED_PL" |
                 mainx.Name == "EMBED";
      // & binds tighter than |, so each prefix test is paired with !COL.
      bool COLP = !COL & mainx.Profile.ProfileString.StartsWith("W") |
                  !COL & mainx.Profile.ProfileString.StartsWith("MC") |
                  !COL & mainx.Profile.ProfileString.StartsWith("C");
      bool BEAM = mainx.Name == "BEAM" | mainx.Name == "TRUSSCHORD" |
                  mainx.Name == "TOP_CHORD" | mainx.Name == "BTM_CHORD" |
                  mainx.Name == "V_BRACE" | mainx.Name == "VBRACE" | COLP;
      bool RETURNTF = false;
      if (COL)
      {
        RETURNTF = true;
      }
      // checkifclose runs even for COL parts already accepted, since & does not short-circuit.
      if (checkifclose(part, Piece, mainx, CODE) & BEAM)
      {
        RETURNTF = true;
      }
      if (RETURNTF)
        return true;
      return false;
    }
    // methods to compare bounding box
    public static bool checkifclose(Beam part, Beam Piece, Beam mainx, string CODE)
    {
      ContourPlate plt = new ContourPlate();
      plt.Identifier.ID = part.Identifier.ID;
      ArrayList cpts = new ArrayList();
      if (plt.Select())
      {
        cpts = plt.Contour.ContourPoints;
      }
      else
      {
        cpts.Add(new ContourPoint(part.StartPoint, null));
        cpts.Add(new ContourPoint(part.EndPoint, null));
      }
      foreach (ContourPoint pts in cpts)
      {
        double x = 0.0;
        double y = 0.0;
        double z = 0.0;
        double cen = PartProfileParam.PartWidth(mainx);
        if (PartType.BRACETYPE(Piece))
        {
          cen = 1000.0;          
        }

        Point pp = new Point(pts.X, pts.Y, pts.Z);
        if (CODE == "CONN_CODE_END1")
        {
          x = pp.X - Piece.StartPoint.X;
          y = pp.Y - Piece.StartPoint.Y;
          z = pp.Z - Piece.StartPoint.Z;
          // Example: threshold 300, point (100,200,0), start (0,0,0): distance about 223.6, so
          // true. The test is strict, so a point exactly at the threshold does not count.
          if (Math.Sqrt((x * x) + (y * y) + (z * z)) < cen)
            return true;
        }
        if (CODE == "CONN_CODE_END2")
        {
          x = pp.X - Piece.EndPoint.X;
          y = pp.Y - Piece.EndPoint.Y;
          z = pp.Z - Piece.EndPoint.Z;
          if (Math.Sqrt((x * x) + (y * y) + (z * z)) < cen)
            return true;
        }
      }
      return false;
    }
    // Clears the connection properties stored on one end of a beam
    public static void CleanConn(Beam beam, bool start)
    {
      if (start)
      {
        beam.SetUserProperty("CONN_CODE_END1", string.Empty);
        beam.SetUserProperty("Velnoto1origMConnect", string.Empty);
        beam.SetUserProperty("Velnoto1origVShear", -2147483648.0);
        beam.SetUserProperty("Velnoto1origHShear", -2147483648.0);
        beam.SetUserProperty("Velnoto1origAxialT", -2147483648.0);
        beam.SetUserProperty("Velnoto1origAxialC", -2147483648.0);
        beam.SetUserProperty("Velnoto1origXXMoment", -2147483648.0);
        beam.SetUserProperty("Velnoto1origYYMoment", -2147483648.0);
        beam.SetUserProperty("Velnoto1origTorsion", -2147483648.0);
        beam.SetUserProperty("Velnoto1origTorsion", -2147483648.0);
        beam.SetUserProperty("Velnoto1origUDL", -2147483648.0);

        beam.SetUserProperty("ADUtilityRatio1", -2147483648.0);
        beam.SetUserProperty("CONN_CAP_END1", -2147483648.0);
        beam.SetUserProperty("CONN_CODE_END1", -2147483648.0);
        beam.SetUserProperty("CONN_CAP_END1", string.Empty);
        beam.SetUserProperty("Velnoto1CompGUID", string.Empty);
        beam.SetUserProperty("Velnoto1shear", -2147483648.0);
        beam.SetUserProperty("Velnoto1shearZ", -2147483648.0);
        beam.SetUserProperty("Velnoto1axial", -2147483648.0);
        beam.SetUserProperty("Velnoto1axialcomp", -2147483648.0);
        beam.SetUserProperty("Velnoto1moment", -2147483648.0);
        beam.SetUserProperty("Velnoto1momentY", -2147483648.0);
        beam.SetUserProperty("Velnoto1torsion", -2147483648.0);

        beam.SetUserProperty("VelnotoConnectionId1", -2147483648.0);
      }
      else
      {
        beam.SetUserProperty("CONN_CODE_END2", string.Empty);
        beam.SetUserProperty("Velnoto2origMConnect", string.Empty);
        beam.SetUserProperty("Velnoto2origVShear", -2147483648.0);
        beam.SetUserProperty("Velnoto2origHShear", -2147483648.0);
        beam.SetUserProperty("Velnoto2origAxialT", -2147483648.0);
        beam.SetUserProperty("Velnoto2origAxialC", -2147483648.0);
        beam.SetUserProperty("Velnoto2origXXMoment", -2147483648.0);
        beam.SetUserProperty("Velnoto2origYYMoment", -2147483648.0);
        beam.SetUserProperty("Velnoto2origTorsion", -2147483648.0);
        beam.SetUserProperty("Velnoto2origTorsion", -2147483648.0);
        beam.SetUserProperty("Velnoto2origUDL", -2147483648.0);

        beam.SetUserProperty("ADUtilityRatio2", -2147483648.0);
        beam.SetUserProperty("CONN_CAP_END2", -2147483648.0);
        beam.SetUserProperty("CONN_CAP_END2", string.Empty);
        beam.SetUserProperty("CONN_CODE_END2", -2147483648.0);
        beam.SetUserProperty("Velnoto2CompGUID", string.Empty);
        beam.SetUserProperty("Velnoto2shear", -2147483648.0);
        beam.SetUserProperty("Velnoto2shearZ", -2147483648.0);
        beam.SetUserProperty("Velnoto2axial", -2147483648.0);
        beam.SetUserProperty("Velnoto2axialcomp", -2147483648.0);
        beam.SetUserProperty("Velnoto2moment", -2147483648.0);
        beam.SetUserProperty("Velnoto2momentY", -2147483648.0);
        beam.SetUserProperty("Velnoto2torsion", -2147483648.0);

        beam.SetUserProperty("VelnotoConnectionId2", -2147483648.0);
      }

      int conncount = 0;
      // If the report property cannot be read, conncount stays 0 and the shared fields are reset
      // as for an unconnected beam.
      beam.GetReportProperty("HAS_CONNECTIONS", ref conncount);
      if (conncount <= 0)
      {
        beam.SetUserProperty("VelnotoProfile", string.Empty);
        beam.SetUserProperty("VelnotoMaterial", string.Empty);
        beam.SetUserProperty("VelnotoAxisX_X", -2147483648.0);
        beam.SetUserProperty("VelnotoAxisX_Y", -2147483648.0);
        beam.SetUserProperty("VelnotoAxisX_Z", -2147483648.0);
        beam.SetUserProperty("VelnotoAxisY_X", -2147483648.0);
        beam.SetUserProperty("VelnotoAxisY_Y", -2147483648.0);
        beam.SetUserProperty("VelnotoAxisY_Z", -2147483648.0);
        beam.SetUserProperty("VelnotoOrigin_X", -2147483648.0);
        beam.SetUserProperty("VelnotoOrigin_Y", -2147483648.0);
        beam.SetUserProperty("VelnotoOrigin_Z", -2147483648.0);
      }
    }
    // method to Obtain the connection type
    public static int GetConnType(Model model, Beam beam, int side, Export export)
    {
      int iRetVal;
      if (DetEndConnected(beam, "CONN_CODE_END" + side) != 0)
      {
        iRetVal = 1;// default
        string cguid = string.Empty;
        if (beam.GetUserProperty("Velnoto" + side + "CompGUID", ref cguid))
        {
          Identifier idtemp = model.GetIdentifierByGUID(cguid);
          if (idtemp != null)
          {
            if (idtemp.ID != 0)
            {
              Connection connection = new Connection();
              connection.Identifier = idtemp;
              if (connection.Select())
              {
                // check for simple connections
                string cComp = string.Empty;
                // The property is read as text and as an integer, so a value stored in either form
                // is found. iConn stays -10 when no integer was read.
                beam.GetUserProperty("VelnotoPrevPref" + side, ref cComp);
                int iConn = -10;
                beam.GetUserProperty("VelnotoPrevPref" + side, ref iConn);
                if (!string.IsNullOrEmpty(cComp) || iConn != -10)
                {
                  string connId = string.Empty;
                  if (beam.GetUserProperty("VelnotoConnectionId" + side, ref connId))
                  {
                    int tempId = 0;
                    if (int.TryParse(connId, out tempId))
                    {
                      // A connection ID that is missing or not an integer keeps the default 1.
                      iRetVal = tempId;
                    }
                  }
                }
                // ReEngineered Connection for Moment transfer
                else if (export.revisedConn.Contains(cguid))
                {
                  iRetVal = -2;
                }
                // Forced re-engineered connections
                else if (export.reEngineerConn.Contains(cguid))
                {
                  iRetVal = -1;
                }
                // Usual connections
                else
                {
                  string connId = string.Empty;
                  if (beam.GetUserProperty("VelnotoConnectionId" + side, ref connId))
                  {
                    int tempId = 0;
                    if (int.TryParse(connId, out tempId))
                    {
                      iRetVal = tempId;
                    }
                  }
                }
              }
            }
          }
        }
      }
      else
      {
        iRetVal = 0;
      }
      return iRetVal;
    }
  }
}
