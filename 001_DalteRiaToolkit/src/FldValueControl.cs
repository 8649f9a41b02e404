namespace DalteRia.Toolkit
{
    public partial class FldControlUtil
    {
        /// <summary>
        /// A control that holds the value of a field.
        /// </summary>
        public interface IFldValueControl
        {
        }
    }
}
