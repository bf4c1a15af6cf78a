/*
 * Exercises the users, roles, department, dictionary and notice screens through their controllers,
 * checking each change through the BLL classes or the list actions' JSON. The constructor signs in
 * as the administrator, and tests that check ownership switch to user 999 and, where they go on,
 * back again. Unique names from Web.Unique let each search match only this run's rows.
 */
using System.Data;
using System.Linq;
using Model;
using Newtonsoft.Json.Linq;
using UI.Controllers;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The screens from another version, through their controllers as joined to this version.
    /// </summary>
    public class OtherVersionTests
    {
        /// <summary>
        /// Each test gets a new instance, so each starts as the administrator.
        /// </summary>
        public OtherVersionTests()
        {
            Web.SignInAdmin();
        }

        [Fact]
        public void UsersScreenEditsLocksAndDeletesThroughUser()
        {
            UsersController users = Web.Controller(new UsersController());
            string login = Web.Unique("o");
            Assert.Equal("", users.Edit(new UserInfo { LoginID = login, UserName = "旧版" }));
            int id = new BLL.User().GetModelByLoginID(login).UserID;
            // Searching by the unique login gives exactly one row in totalcount.
            JObject list = JObject.Parse(users.GetList(new QueryInfo { Key = login, Page = 1, Limit = 10 }));
            Assert.Equal(1, (int)list["totalcount"]);
            // SetStatus to 0 shows up as State 0 on the stored user.
            Assert.Equal("", users.SetStatus(id, 0));
            Assert.Equal(0, new BLL.User().GetModel(null, id).State);

            Web.SignIn(999, "other", 1);
            // User 999 is refused the delete with the no-permission message; the same delete as
            // administrator then succeeds with an empty answer.
            Assert.Equal("对不起，您没有此操作权限！", Web.Controller(new UsersController()).Delete(id));
            Web.SignInAdmin();
            Assert.Equal("", Web.Controller(new UsersController()).Delete(id));
        }

        [Fact]
        public void RolesScreenManagesMembersThroughRoleUser()
        {
            RolesController roles = Web.Controller(new RolesController());
            string login = Web.Unique("r");
            new BLL.User().AddOrEdit(new UserInfo { LoginID = login });
            int userId = new BLL.User().GetModelByLoginID(login).UserID;
            // Adding the user to role 2 with flag 1 makes the member list show Flag 2 for that
            // user.
            Assert.Equal("", roles.ManageRoleUser(2, userId, 1));
            JObject members = JObject.Parse(roles.GetRoleUser(new QueryInfo { RoleID = "2", Key = login }));
            Assert.Equal(2, (int)members["data"][0]["Flag"]);
            Assert.Equal("", roles.ManageRoleUser(2, userId, 0));
            // After removal with flag 0 the user is still listed under the key, but Flag comes
            // back as JSON null.
            Assert.Equal(JTokenType.Null, JObject.Parse(roles.GetRoleUser(new QueryInfo { RoleID = "2", Key = login }))["data"][0]["Flag"].Type);
        }

        [Fact]
        public void DepartmentWithChildrenIsNotDeleted()
        {
            DepartmentController departments = Web.Controller(new DepartmentController());
            string name = Web.Unique("d");
            Assert.Equal("", departments.Edit(new DepartmentInfo { DeptName = name }));
            // The new department is found by its unique name to get the ID the child points to
            // through ParentID.
            int parent = new BLL.Department().GetModelList().Single(d => d.DeptName == name).DeptID;
            Assert.Equal("", departments.Edit(new DepartmentInfo { DeptName = name + "子", ParentID = parent }));
            // GetDeptList answers JSON in which the child appears under a "name" key.
            Assert.Contains("\"name\":\"" + name + "子\"", departments.GetDeptList(new QueryInfo()));
            // A department with a child is refused with a message rather than deleted.
            Assert.Equal("存在下级部门，不允许删除！", departments.Delete(parent));
        }

        [Fact]
        public void DictValuesAreListedUnderTheirKey()
        {
            DictController dict = Web.Controller(new DictController());
            string value = Web.Unique("v");
            Assert.Equal("", dict.Edit(new DictValueInfo { KeyID = 1, ValueName = value }));
            // The value added under key 1 is expected last on the first page of ten, with key 1
            // joined to its name.
            JObject list = JObject.Parse(dict.GetList(new QueryInfo { KeyID = "1", Page = 1, Limit = 10 }));
            Assert.Equal(value, (string)list["data"].Last["ValueName"]);
            Assert.Equal("班级类型", (string)list["data"].Last["KeyName"]);
        }

        [Fact]
        public void NoticeIsChangedOnlyByItsWriter()
        {
            NoticeController notices = Web.Controller(new NoticeController());
            string title = Web.Unique("n");
            Assert.Equal("", notices.Edit(new NoticeInfo { Title = title, Content = "<p>内容</p>" }));
            DataTable page = new BLL.Notice().GetList(new QueryInfo { Key = title, Page = 1, Limit = 10 });
            // NoticeID is read from the first row of the search for the unique title.
            int id = (int)page.Rows[0]["NoticeID"];

            Web.SignIn(999, "other", 1);
            // User 999 is refused the edit of the administrator's notice, and the stored title
            // stays as written.
            Assert.Equal("对不起，您没有此操作权限！", Web.Controller(new NoticeController()).Edit(new NoticeInfo { NoticeID = id, Title = "x" }));
            Assert.Equal(title, new BLL.Notice().GetModel(null, id).Title);
        }
    }
}
