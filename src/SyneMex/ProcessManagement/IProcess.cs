namespace SyneMex.ProcessManagement
{
    /**
        The ProcessManager holds onto all running processes. A process is an object
        that has it's own specific update which responds on a new frame. So... this serves as a MVP.
    **/
    public interface IProcess
    {
        void ManagedUpdate();
    }
}
