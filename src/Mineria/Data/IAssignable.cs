/*
 * Declares Assign, which takes any other object as its source.
 */
namespace Mineria.Data {
    public interface IAssignable {
        void Assign(object other);
    }
}  // namespace Mineria.Data
