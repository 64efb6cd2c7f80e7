namespace MobileAppExercise
{
    /// <summary>
    /// One shared Test value for the whole app, so every write overwrites it.
    /// </summary>
    public static class UserControlData
    {
        public static string Test; // static variable is a field which belongs to the Class and not to object(instance). Static variables are initialized only once , at the start of the execution. These variables will be initialized first, before the initialization of any istance variables
    }
}
