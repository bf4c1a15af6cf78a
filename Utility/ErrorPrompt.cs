namespace Utility
{
    /// <summary>
    /// The messages returned to the page when a write changes no row.
    /// </summary>
    public static class ErrorPrompt
    {
        public const string AddError = "添加失败，请联系管理员！";
        public const string UpdateError = "修改失败，请联系管理员！";
        public const string DeleError = "删除失败，请联系管理员！";
        public const string SetError = "设置失败，请联系管理员！";
    }
}
