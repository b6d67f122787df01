/*
 * Holds the body text and bottom margin settings for a predefined text form object, both starting
 * unset (null text, zero margin).
 */
namespace SelfEvaluation.Domain.Entities.FormObjects
{
    public class PredefinedTextObjectProperties : IFormObjectProperties
    {
        #region Private Members
        string _bodyText = null;
        int _bottomMargin = 0;
        #endregion

        #region Public Properties
        public string BodyText
        {
            get { return _bodyText; }
            set { _bodyText = value; }
        }
        public int BottomMargin
        {
            get { return _bottomMargin; }
            set { _bottomMargin = value; }
        }
        #endregion
    }
}
