using Microsoft.VisualBasic.Devices;

namespace WraperDeCom.My
{
    /// <summary>
    /// The VB "My" namespace in its plainest form: My.Computer over Microsoft.VisualBasic.Devices.
    /// </summary>
    internal static class MyProject
    {
        private static Computer m_Computer;

        internal static Computer Computer
        {
            get
            {
                if (m_Computer == null)
                {
                    m_Computer = new Computer();
                }
                return m_Computer;
            }
        }
    }
}
