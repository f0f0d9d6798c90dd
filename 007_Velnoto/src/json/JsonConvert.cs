/*
 * Defines seven value kinds with fixed integer codes.
 */
namespace Velnoto.json {
    public enum JValueType {
        /// <summary>
        /// jstring is zero, so it is the default kind.
        /// </summary>
        jstring = 0, jint = 1, jdouble = 2, jobject = 3, jbool = 4, jarray = 5, jnull = 6
    };
}
