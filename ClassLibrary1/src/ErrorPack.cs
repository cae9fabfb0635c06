namespace ClassLibrary1
{
    public class ErrorPack
    {
        /// <summary>
        /// processTime is local time as 14 digits, yyyyMMddHHmmss.
        /// </summary>
        public static string getErrorJson(string errorMsg, int status)
        {
            ReturnFatherJson returnjson = new ReturnFatherJson();
            returnjson.processTime = System.DateTime.Now.ToString("yyyyMMddHHmmss");
            returnjson.message = errorMsg;
            returnjson.status = status;
            return JsonTool.deser(returnjson);
        }

    }
}
