/*
 * Declares an operation kind enum whose only member is Sub.
 */
namespace MCTools.Models {
    public enum OperationType {
        Sub
    }
}
