using Velnoto;

namespace IxleVia {
    internal class SharedClass {
        public SharedClass() {
        }
    }
}
