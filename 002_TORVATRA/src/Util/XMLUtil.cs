/*
 * Reads child-element text from LINQ to XML elements and treats a missing or whitespace-only child
 * as absent. getValue returns the text, returns null when the value is absent, and throws only
 * when the caller marks the value as required. getIntValue builds on getValue: it returns -1 for
 * an absent optional value and wraps parse failures in ParameterParseFailed.
 */
using System;
using System.Xml.Linq;
using TORVATRA.Error;
using TORVATRA.Log;

namespace TORVATRA.Util
{
    public class XMLUtil
    {
        private static Logger log = new Logger(typeof (XMLUtil));
        private static ErrorCodesAndType _errorType = new ErrorCodesAndType(MajorCode.Execute, MinorCode.Common,
            ProcessType.XMLUtil);

        public static string getValue(XElement element, string elementName, bool isMust = false)
        {
            if (element == null)
                throw new ArgumentNullAssert("element", 0, _errorType);
            if (elementName == null)
                throw new ArgumentNullAssert("elementName", 1, _errorType);
            if (string.IsNullOrWhiteSpace(elementName))
                throw new ArgumentEmptyAssert("elementName", 1, _errorType);
            // A child that exists but holds only whitespace counts as missing, so "<n> </n>"
            // returns null or throws just like an absent n element.
            string value = element.Element(elementName) == null ? null : element.Element(elementName).Value;
            if (string.IsNullOrWhiteSpace(value))
            {
                if (isMust)
                    throw new ParameterNullException("XML Element Value(" + elementName + ")", 2, _errorType);
                return null;
            }
            return value;
        }

        public static int getIntValue(XElement element, string elementName, bool isMust = false)
        {
            if (element == null)
                throw new ArgumentNullAssert("element", 3, _errorType);
            if (elementName == null)
                throw new ArgumentNullAssert("elementName", 4, _errorType);
            if (string.IsNullOrWhiteSpace(elementName))
                throw new ArgumentEmptyAssert("elementName", 4, _errorType);
            string str = getValue(element, elementName, isMust);
            // -1 marks an absent optional value, so a real value of -1 cannot be told apart from a
            // missing one.
            if (str == null)
                return -1;
            try
            {
                return int.Parse(str);
            }
            catch (Exception e)
            {
                // Numbers 3 to 5 continue after getValue's 0 to 2, so every check in the class
                // carries its own number.
                throw new ParameterParseFailed("XML Element Value(" + elementName + ")", 5, e, _errorType);
            }
        }
    }
}
