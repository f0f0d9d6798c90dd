namespace Velnoto
{
    // How cuts and copes follow a skewed main member ("skew_cut", "top_cope_skewed", ...).
    public enum SkewedBehavior { SquareToFiller, FollowMain, FollowMainThruWeb, FollowMainBeforeWeb }

    // How cuts and copes follow a sloped secondary member ("slope_cut", "top_cope_sloped", ...).
    public enum SlopedBehavior { SquareToFiller, SquareToMain }
}
