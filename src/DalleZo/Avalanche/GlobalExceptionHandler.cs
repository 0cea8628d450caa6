/*
 * Holds two static delegates that other code sets to attach or detach the global exception
 * handlers. The two static methods call whichever delegate is set. A call made before a delegate
 * is assigned does nothing.
 */
#region Using
#endregion

namespace DalleZo.Avalanche
{
    /// <summary>
    /// This class provides hooks through which other code can register the functions that attach
    /// and detach the global exception handlers. Calling the attach/detach methods invokes the
    /// registered delegates, if any.
    /// </summary>
    public class GlobalExceptionHandler
    {
        public static GEHDelegate AttachGlobalExceptionHandlersDelegate; 
        public static GEHDelegate DetachGlobalExceptionHandlersDelegate; 

        public static void AttachGlobalExceptionHandlers()
        {
            if (AttachGlobalExceptionHandlersDelegate != null)
                AttachGlobalExceptionHandlersDelegate();
        }

        public static void DetachGlobalExceptionHandlers()
        {
            if (DetachGlobalExceptionHandlersDelegate != null)
                DetachGlobalExceptionHandlersDelegate();
        }
    }
}
