namespace Velnoto
{
    // JSON search depths (maxdepth of JsonNamedValue.Get*).
    public static class Prec
    {
        // Only the object's own members.
        public const int INVARIANT = 1;
    }
}
