global using IOJob = Meldania.Engine.IO.IOJob;

namespace Meldania.Engine.IO
{
    // A running load of an IOInstruction; Asset holds what it loaded (a WWW for UnityIO).
    public abstract class IOJob
    {
        public IOInstruction Instruction { get; protected set; }
        public object Asset { get; protected set; }
        public bool IsDone { get; protected set; }
        public bool IsDoneSuccess { get; protected set; }
        public bool IsDoneFailure { get { return IsDone && !IsDoneSuccess; } }
        public abstract float Progress { get; }
        public abstract void Abort();
    }
}
