/*
 * JSON shapes returned by the Vatstack API, with property names matching the keys in the sample
 * JSON above each class. They are a stored validation record, a single validation result, a list
 * of results with its count, and a hit quota of capacity and used calls. VatIdValidation
 * deserializes the last three.
 */
using System.Collections.Generic;

namespace obletec.DocumentRecognition.DataObjects.VatstackAPIResponse
{
    // {"_id":"<id>","http_method":"POST","Response":{"Company_Address":"","Company_Name":"","Country_Code":"CH","Query":"CHE-#########","Success":true,"Valid":false,"Valid_Format":false,"Vat_Number":"CHE-#########"},"user":"<user-id>","created":"2020-02-25T08:48:52.069Z","updated":"2020-02-25T08:48:52.069Z","__v":0,"id":"<id>"}

    public class ValidationCache
    {
        public string _id { get; set; }
        public string http_method { get; set; }

        public ValidationResponse Response { get; set; }

        public string user { get; set; }
        public string created { get; set; }
        public string updated { get; set; }
        public string __v { get; set; }
        public string id { get; set; }
    }

    // {"Company_Address":"","Company_Name":"","Country_Code":"CH","Query":"CHE-#########","Success":true,"Valid":false,"Valid_Format":false,"Vat_Number":"CHE-#########"}
    public class ValidationResponse
    {
        public string Company_Address { get; set; }
        public string Company_Name { get; set; }
        public string Country_Code { get; set; }
        public string Query { get; set; }
        public bool Success { get; set; }
        /// <summary>
        /// Valid is a string rather than a bool: VatIdValidation maps blank to NotVerified and
        /// otherwise uses bool.Parse, which accepts only true or false in any letter case, so any
        /// other text throws into its catch and also gives NotVerified.
        /// </summary>
        public string Valid { get; set; }
        public bool Valid_Format { get; set; }
        public string Vat_Number { get; set; }
    }

    // {"Validations_Count":196,"Validations":[{"Company_Address":"","Company_Name":"","Country_Code":"AT","Query":"ATU###########","Success":true,"Valid":true,"Valid_Format":true,"Vat_Number":"ATU###########"},.. ]}
    public class ValidationsResponse
    {
        /// <summary>
        /// Count reported by the API; VatIdValidation ignores it and searches Validations by Query
        /// instead.
        /// </summary>
        public int Validations_Count { get; set; }
        public List<ValidationResponse> Validations { get; set; }
    }

    //{"_id":"<id>","Capacity":50,"Used":2,"action":"reset","user":"<user-id>","created":"2020-02-16T20:45:36.027Z","updated":"2020-02-17T07:19:52.712Z","__v":0}
    public class HitsResponse
    {
        /// <summary>
        /// VatIdValidation posts a new validation only while Used is below Capacity: 2 of 50 allows
        /// a post, 50 of 50 does not.
        /// </summary>
        public int Capacity { get; set; }
        public int Used { get; set; }
    }
}
