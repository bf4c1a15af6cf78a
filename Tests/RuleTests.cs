/*
 * Checks three BLL rules that run without a database: identity-number validation for teacher
 * logins, the mapping from SMS gateway answer codes to state text, and the HTML of the left-hand
 * menu built from a DataTable.
 */
using System.Data;
using BLL;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rules of the first commit that need no database.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TeacherLoginMustBeAValidIdNumber()
        {
            // Both upper- and lower-case X pass as the final character; each refused case carries
            // its reason as the assertion message.
            Assert.True(ValidateID.ValidateVer2ID("11010519491231002X"));
            Assert.True(ValidateID.ValidateVer2ID("11010519491231002x"));
            Assert.False(ValidateID.ValidateVer2ID("110105194912310021"), "wrong check digit");
            Assert.False(ValidateID.ValidateVer2ID("110105194902300028"), "no 30 February");
            Assert.False(ValidateID.ValidateVer2ID("99010519491231002X"), "no such province");
            Assert.False(ValidateID.ValidateVer2ID("1101051949123100"), "too short");
        }

        [Fact]
        public void GatewayAnswersBecomeTheSmsState()
        {
            // Each gateway code maps to its own text, and "1" is the only success shown.
            Assert.Equal("没有该用户账户", User.GetMobileMSMStatus("-1"));
            Assert.Equal("密钥不正确（不是用户密码）", User.GetMobileMSMStatus("-2"));
            Assert.Equal("手机号格式不正确", User.GetMobileMSMStatus("-4"));
            Assert.Equal("手机号码为空", User.GetMobileMSMStatus("-41"));
            Assert.Equal("发送成功", User.GetMobileMSMStatus("1"));
        }

        /// <summary>
        /// Three rows: top-level entry 1 with Sort 2, its child entry 2, and top-level entry 3 with
        /// Sort 1.
        /// </summary>
        private static DataTable Menus()
        {
            DataTable dt = new DataTable();
            foreach (string name in new[] { "MenuID", "ParentID", "Sort" })
            {
                dt.Columns.Add(name, typeof(int));
            }
            foreach (string name in new[] { "MenuName", "Link", "Icon" })
            {
                dt.Columns.Add(name, typeof(string));
            }
            dt.Rows.Add(1, 0, 2, "系统管理", "", "layui-icon-set");
            dt.Rows.Add(2, 1, 1, "菜单管理", "/Menu/Index", "layui-icon-menu");
            dt.Rows.Add(3, 0, 1, "帮助", "/Help/Index", "layui-icon-help");
            return dt;
        }

        [Fact]
        public void LeftMenuNestsChildrenUnderTheirParentInSortOrder()
        {
            string html = new UserMenu().GetLeftMenu(0, Menus(), 0);
            // Help, with Sort 1, comes before system management, with Sort 2, though it is added
            // later.
            Assert.True(html.IndexOf("帮助") < html.IndexOf("系统管理"), "siblings follow Sort");
            // A link such as /Help/Index is written as ../Help/Index in lay-href.
            Assert.Contains("<li class='layui-nav-item'>  <a href='javascript:;' lay-href='../Help/Index'>", html);
            // The child of entry 1 sits inside a layui-nav-child list.
            Assert.Contains("<dl class='layui-nav-child'><dd>  <a href='javascript:;' lay-href='../Menu/Index'>", html);
        }
    }
}
