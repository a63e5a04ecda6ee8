/*
 * Reaches a text-to-speech plug-in assembly by reflection: Initialize loads the assembly and its
 * type into shared static fields, and TextToSpeech and GetVoices call that type's public static
 * methods through InvokeStaticMethod. Each public call runs Initialize first while the flag is
 * still false, so a load that threw is tried again on the next call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CTI32NetLib
{
    class MicrosoftTTSHelper
    {
        static MicrosoftTTSHelper()
        {
        }

        static Assembly _Assembly;
        static Type _Type;

        /// <summary>
        /// Set only when Initialize gets through without an exception.
        /// </summary>
        static bool _isInitialized;

        public static void Initialize()
        {
            try
            {
                // The plug-in is looked for beside the application, whatever the current directory.
                _Assembly = Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CTI32MicrosoftTts.DLL"));
                _Type = _Assembly.GetType("CTI32MicrosoftTts.CTI32MicrosoftTts");
                _isInitialized = true;
                HmpInterface.Log("Initialized Microsoft TTS");
            }
            catch (Exception ex)
            {
                HmpInterface.Log("Unable to load CTI32MicrosoftTts. Exception: {0}. StackTrace: {1}", ex.Message, ex.StackTrace);
            }
        }

        private static Object InvokeStaticMethod(String methodName, Object[] args)
        {
            // Parameter types come from the arguments' runtime types, so the overload must match
            // them exactly; with null args, the empty array selects a parameterless method.
            Type[] types = new Type[] { };

            if (args != null)
            {
                types = new Type[args.Length];

                for (int i = 0; i < args.Length; ++i)
                {
                    types[i] = args[i].GetType();
                }
            }
            MethodInfo method = null;

            try
            {
                method = _Type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static, null, types, null);
            }
            catch (Exception ex)
            {
                HmpInterface.Log("Unable to load method {0}. Exception: {1}. StackTrace: {2}",methodName, ex.Message, ex.StackTrace);
            }
            // A method that wasn't found, or a plug-in that didn't load, gives null.
            if (method == null)
            {
                HmpInterface.Log("Unable to load method {0}.", methodName);
                return null;
            }
            return method.Invoke(null, args);
        }

        public static Boolean TextToSpeech(String text, String filename, String voice)
        {
            if (!_isInitialized)
            {
                Initialize();
            }
            // Assumes the plug-in's Speak(string, string, string) returns bool; no method is false.
            return (InvokeStaticMethod("Speak", new Object[] {text, filename, voice}) as Boolean?) == true;
        }

        public static List<string> GetVoices()
        {
            if (!_isInitialized)
            {
                Initialize();
            }
            // A missing method gives an empty list rather than null; the cast expects the plug-in
            // to return a List<string>.
            return (List<string>)InvokeStaticMethod("GetVoices", null) ?? new List<string>();
        }
    }
}
