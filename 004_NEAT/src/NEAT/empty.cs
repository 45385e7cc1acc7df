/*
 * Declares a public class whose only member is a parameterless constructor that does nothing.
 */
namespace NEAT {
    public class empty {
        public empty() {}
    }
}
