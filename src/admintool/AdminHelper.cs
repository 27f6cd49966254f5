using aldetor.microfire;
using System;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

namespace aldetor.admintool
{
    public class AdminHelper
    {
        public AdminHelper() { }

        /// <summary>
        /// Returns a URL-encoded form body with keys sorted and a timestamp and auth field added.
        /// The signature is an HMAC of the lowercased body, keyed with an HMAC of the timestamp.
        /// </summary>
        public static byte[] GetSignedBody(string _apiKey, Dictionary<string, string> _body)
        {
            //get verified server timestamp
            DateTime now = MicroFireService.Instance.GetServerTime().ToUniversalTime();
            // Seconds since the Unix epoch in UTC, truncated to an int.
            double temp = now.Subtract(new DateTime(1970, 1, 1)).TotalSeconds;
            int timestamp = (int)temp;

            //create empty list to hold all post variables
            List<string> sortedValues = new List<string>();

            //iterate over all post variables and add their names to array
            foreach (String paramKey in _body.Keys)
            {
                sortedValues.Add(paramKey);
            }

            //add timestamp to post variables
            sortedValues.Add("timestamp");

            //sort the keys of the variables
            sortedValues.Sort();

            //declare first StringBuilder to create final signature string
            StringBuilder sb = new StringBuilder();
            //declare second StringBuilder to create the body for making 
            //the API call inside of a separate StringBuilder
            //so we don't have to do a second iteration over all body variables
            //this is purely for performance
            StringBuilder sb2 = new StringBuilder();

            //iterate over all sorted body variables
            for (int i = 0; i < sortedValues.Count; i++)
            {
                //add '&' if we are at the second variable or further
                if (i > 0)
                {
                    // The signed string and the sent body are built in step, with the same key
                    // order and separators.
                    sb.Append("&");
                    sb2.Append("&");
                }

                //check for timestamp parameter and use the timestamp instead of 
                //the value to encrypt, add value to the send body later on
                if (sortedValues[i] == "timestamp")
                {
                    sb.Append("timestamp=" + timestamp);
                    sb2.Append("timestamp=" + timestamp);
                }
                else
                {
                    // Only the signed copy is lowercased, so the receiver must lowercase values
                    // the same way before it checks the signature. Encoded spaces appear as %20
                    // instead of +.
                    sb.Append(sortedValues[i] + "=" + WWW.EscapeURL(_body[sortedValues[i]]).Replace("+", "%20").ToLower());
                    sb2.Append(sortedValues[i] + "=" + WWW.EscapeURL(_body[sortedValues[i]]).Replace("+", "%20"));
                }
            }

            //create the first HMAC encryption with a concatenated API key and the timestamp
            HMACSHA256 encryptor = new HMACSHA256(Encoding.UTF8.GetBytes("aldetor" + _apiKey));
            // The key for the second HMAC changes every second, so each signature is bound to its
            // timestamp.
            byte[] hashVal = encryptor.ComputeHash(Encoding.UTF8.GetBytes(timestamp.ToString()));

            //create second HMAC encryption with the first encryption as API key for this one
            byte[] hashVal2 = new HMACSHA256(hashVal).ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));

            //add the calculated encryption hash to the body
            sb2.Append("&auth=" + WWW.EscapeURL(Convert.ToBase64String(hashVal2)).Replace("+", "%20"));
            //return the body in it's final form
            return Encoding.UTF8.GetBytes(sb2.ToString());
        }
    }
}
