namespace Fly
{
    /// <summary>
    /// A component is an individual function that a gameobject has.
    /// It lets GOs dynamically absorb functionality by just implementing functions in the child classes while being easy to debug.
    /// </summary>
    public class GOComponent
    {
        protected GameObj owner;

        protected int id;

        public int ID { get { return id; } }

        /// <summary>
        /// The owner is fixed at construction; id is never set here, so ID stays zero unless a
        /// subclass assigns it.
        /// </summary>
        public GOComponent(GameObj obj)
        {
            this.owner = obj;
        }
    }
}
