using System;

namespace VALTARA
{
    /// <summary>
    /// Argumentos asociados al evento TestScaleAccessCompleted de ISystemTest
    /// </summary>
    public class TestScaleAccessCompletedEventArgs : EventArgs
    {
    }
}
