namespace CYNOVIA.Utils
{
    /**
     * This class can be used to gather hardware specific information and this class is to be used across multiple platform
     * (Kindle, iOS, Amazon) to serve as an abstract layer
     */
    public enum HardwarePlatform
    {
        unknown = -1, // default unknown. should never return this value with updating class with the hardware support
        kindle
    }
}
