// Stand-in for Unity's Android bridge (there is no phone here): each call answers an object
// that names the call. The stand-in phone has no map app installed, so
// getLaunchIntentForPackage answers null; startActivity prints the intent.
using System;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        protected string m_Name;

        public AndroidJavaObject(string iName)
        {
            m_Name = iName;
        }

        public ReturnType Call<ReturnType>(string iMethodName, params object[] iArgs) where ReturnType : AndroidJavaObject
        {
            if (iMethodName == "getLaunchIntentForPackage")
            {
                return null;
            }
            return (ReturnType)new AndroidJavaObject(Describe(iMethodName, iArgs));
        }

        /// <summary>
        /// Other than printing startActivity, this stub calls nothing, unlike Unity, which invokes
        /// the named Java method.
        /// </summary>
        public void Call(string iMethodName, params object[] iArgs)
        {
            if (iMethodName == "startActivity")
            {
                Console.WriteLine("startActivity " + iArgs[0]);
            }
        }

        protected string Describe(string iMethodName, object[] iArgs)
        {
            return m_Name + "." + iMethodName + "(" + string.Join(", ", iArgs) + ")";
        }

        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which releases the Java object
        /// reference.
        /// </summary>
        public void Dispose()
        {
        }

        public override string ToString()
        {
            return m_Name;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string iClassName) : base(iClassName)
        {
        }

        public FieldType GetStatic<FieldType>(string iFieldName) where FieldType : AndroidJavaObject
        {
            return (FieldType)new AndroidJavaObject(m_Name + "." + iFieldName);
        }

        public ReturnType CallStatic<ReturnType>(string iMethodName, params object[] iArgs) where ReturnType : AndroidJavaObject
        {
            return (ReturnType)new AndroidJavaObject(Describe(iMethodName, iArgs));
        }
    }
}
