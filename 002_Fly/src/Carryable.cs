/*
 * A component that records which game object is carrying its owner.
 */
namespace Fly
{
    internal class Carryable : GOComponent
    {
        public GameObj carriedBy;

        public Carryable(GameObj owner)
            : base(owner)
        {
            this.id = 0;
        }
    }
}
