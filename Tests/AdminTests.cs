/*
 * Drives the admin controllers against the database, with every test signed in as the
 * administrator by the constructor. Controller methods return an empty string on success and a
 * message otherwise. Most steps therefore assert equality with "" or with that message, then read
 * the stored row back through the BLL to see the effect. Record names come from Web.Unique, and
 * shared fixtures come from DatabaseTests.RatedClass. The password test restores the admin
 * password, and the settings test writes the SMS template back before it ends.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Model;
using Newtonsoft.Json.Linq;
using UI.Controllers;
using Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The admin screens' jobs that the database tests do not already take, through their controllers.
    /// </summary>
    public class AdminTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts signed in as the
        /// administrator, even after one that signed in as someone else.
        /// </summary>
        public AdminTests()
        {
            Web.SignInAdmin();
        }

        private static UserInfo NewStudent()
        {
            string login = Web.Unique("a");
            // Only LoginID and Phone are given. After the empty-string success, the account is
            // fetched back by its login so callers get its UserID.
            Assert.Equal("", Web.Controller(new UserController()).Edit(new UserInfo { LoginID = login, Phone = "13800000000" }));
            return new BLL.User().GetModelByLoginID(login);
        }

        [Fact]
        public void StudentScreenLocksResetsAndGrantsClasses()
        {
            UserController users = Web.Controller(new UserController());
            UserInfo student = NewStudent();
            Assert.Equal("", users.AllLock());
            Assert.Equal(0, new BLL.User().GetModel(null, student.UserID).State);
            // Locking skips account 1, the administrator whose password the next test changes.
            Assert.Equal(1, new BLL.User().GetModel(null, 1).State);
            Assert.Equal("", users.AllUnLock());
            Assert.Equal(1, new BLL.User().GetModel(null, student.UserID).State);

            // Setting a known, different password first makes the reset visible.
            new BLL.User().UpdatePass(DESEncrypt.Encrypt("changed"), student.UserID);
            Assert.Equal("", users.Reset(student.UserID));
            // The reset password is the encrypted last six characters of the login, so a login
            // ending in 123456 resets to 123456.
            Assert.Equal(DESEncrypt.Encrypt(student.LoginID.Substring(student.LoginID.Length - 6)), new BLL.User().GetModel(null, student.UserID).Pwd);

            var c = DatabaseTests.RatedClass("行政班", "班级教师");
            // SetClass takes the class IDs as a string; the empty string two lines down removes
            // the membership made here.
            Assert.Equal("", users.SetClass(student.UserID, c.classId.ToString()));
            Assert.NotNull(new BLL.ClassUser().GetModel(null, c.classId, student.UserID));
            Assert.Equal("", users.SetClass(student.UserID, ""));
            Assert.Null(new BLL.ClassUser().GetModel(null, c.classId, student.UserID));

            // BatchDelete takes its IDs as a string; one ID is enough.
            Assert.Equal("", users.BatchDelete(student.UserID.ToString()));
            Assert.Null(new BLL.User().GetModel(null, student.UserID));
        }

        [Fact]
        public void OwnInformationAndPasswordAreChanged()
        {
            UserInfo student = NewStudent();
            // Signing in as the student, type 2, makes EditSelf change that account's own record.
            Web.SignIn(student.UserID, student.LoginID, 2);
            UserController user = Web.Controller(new UserController());
            student.UserName = "新名字";
            Assert.Equal("", user.EditSelf(student));
            Assert.Equal("新名字", new BLL.User().GetModel(null, student.UserID).UserName);

            Web.SignInAdmin();
            user = Web.Controller(new UserController());
            // The old password is checked against the stored one, and a mismatch returns this
            // message.
            Assert.Equal("原密码输入错误！", user.UpdatePass("wrong", "x"));
            Assert.Equal("", user.UpdatePass("admin123", "secret"));
            Assert.Equal(DESEncrypt.Encrypt("secret"), new BLL.User().GetModel(null, 1).Pwd);
            // Changing the password back to admin123 keeps later admin logins valid, such as the
            // one in LoginLooksUpTheEncryptedPasswordAndTheState.
            Assert.Equal("", user.UpdatePass("secret", "admin123"));
        }

        [Fact]
        public void TeacherScreenSetsAndRemovesTheClassesTaught()
        {
            // RatedClass already assigns its teacher to the class for c.subId; the new subject
            // gives a second assignment.
            var c = DatabaseTests.RatedClass("行政班", "班级教师");
            string subject = Web.Unique("s");
            new BLL.Subject().AddOrEdit(new SubjectInfo { SubName = subject });
            int subId = new BLL.Subject().GetSubID(null, subject);
            TeachController teach = Web.Controller(new TeachController());
            TeachInfo teacher = new BLL.Teach().GetModel(null, c.teachId);
            teacher.ClassID = c.classId;
            teacher.SubID = subId;
            // SetClassEdit takes the teacher model with ClassID and SubID set to the new pair.
            Assert.Equal("", teach.SetClassEdit(teacher));
            JObject classes = JObject.Parse(teach.GetClassList(new QueryInfo { TeachID = c.teachId.ToString() }));
            // The two rows are the RatedClass subject and the one just set.
            Assert.Equal(2, ((JArray)classes["data"]).Count);
            // DeleteClass removes one assignment by teacher, class and subject; BatchDeleteClass
            // then removes the other from string lists of class and subject IDs.
            Assert.Equal("", teach.DeleteClass(c.teachId, c.classId, subId));
            Assert.Equal("", teach.BatchDeleteClass(c.teachId, c.classId.ToString(), c.subId.ToString()));
            Assert.Empty((JArray)JObject.Parse(teach.GetClassList(new QueryInfo { TeachID = c.teachId.ToString() }))["data"]);
        }

        [Fact]
        public void ClassScoresAreCleared()
        {
            var c = DatabaseTests.RatedClass("行政班", "班级教师");
            // The third array marks Opt1 as checked. RatingIsSavedAndCountedOnTheDashboard shows
            // this saves Opt1's score of 5.
            Assert.Equal("", new BLL.User().AddOrEditScore(new ClassScoreInfo { ClassID = c.classId, SubID = c.subId, UserID = c.userId },
                new[] { c.tempId.ToString() }, new[] { "" }, new[] { "checked" }, new[] { "" }, new[] { "" }, new[] { "" }, new[] { "" }));
            // Clearing the class removes both the student's score and the answer behind it.
            Assert.Equal("", Web.Controller(new ClassController()).ClearClassScore(c.classId));
            Assert.Null(new BLL.User().GetScoreModelByKey(null, c.classId, c.subId, c.userId));
            Assert.Null(new BLL.User().GetAnswerModelByKey(null, c.classId, c.subId, c.userId, c.tempId));
        }

        [Fact]
        public void QuestionsMoveUpAndDown()
        {
            TempController temp = Web.Controller(new TempController());
            string first = Web.Unique("q"), second = Web.Unique("q");
            // The Edit results are not checked here; the IDs are looked up afterwards by object
            // type and title.
            temp.Edit(new TempInfo { ObjType = "学校", TitleText = first, QuesType = "意见建议" });
            temp.Edit(new TempInfo { ObjType = "学校", TitleText = second, QuesType = "意见建议" });
            int firstId = new BLL.Temp().GetTempID(null, "学校", first), secondId = new BLL.Temp().GetTempID(null, "学校", second);
            // MoveUp on the second question swaps contents rather than IDs, so the row with
            // firstId then holds the second title.
            Assert.Equal("", temp.MoveUp(secondId));
            Assert.Equal(second, new BLL.Temp().GetModel(null, firstId).TitleText);
            // MoveDown on firstId swaps them back.
            Assert.Equal("", temp.MoveDown(firstId));
            Assert.Equal(first, new BLL.Temp().GetModel(null, firstId).TitleText);
        }

        [Fact]
        public void MenusAreAddedSwitchedAndKeptWhileTheyHaveChildren()
        {
            MenuController menu = Web.Controller(new MenuController());
            string link = "/" + Web.Unique("M") + "/Index";
            // The name holds double quotes to check that they survive in the JSON tree below.
            // Giving it ParentID 3 makes menu 3 a parent.
            Assert.Equal("", menu.Edit(new MenuInfo { ParentID = 3, MenuName = "新\"菜单\"", Link = link, Sort = 99 }));
            // A second menu with the same Link is refused, whatever its name.
            Assert.Equal("Url[" + link + "]已存在，请重新输入！", menu.Edit(new MenuInfo { ParentID = 3, MenuName = "重复", Link = link }));
            // The new ID is found among all menus by its unique Link.
            int id = (int)new BLL.Menu().GetList(new QueryInfo()).Rows.Cast<DataRow>().Single(r => (string)r["Link"] == link)["MenuID"];
            Assert.Equal("", menu.SetState(id, 0));
            Assert.Equal(0, new BLL.Menu().GetModel(null, id).State);
            // $..name collects the name of every node at any depth. JArray.Parse succeeds only if
            // the quotes were escaped.
            Assert.Contains("新\"菜单\"", JArray.Parse(new BLL.Menu().GetListForEdit(new QueryInfo())).SelectTokens("$..name").Select(t => (string)t));
            // Menu 3 now has at least the new child, so deleting it is refused.
            Assert.Equal("存在下级菜单，不允许删除！", menu.Delete(3));
            Assert.Equal("", menu.Delete(id));
        }

        [Fact]
        public void RolesTakeOnlyTheKnownNames()
        {
            RoleController role = Web.Controller(new RoleController());
            // Any name outside the fixed list is refused with a message that begins with this
            // text.
            Assert.StartsWith("角色名称只能是", role.Edit(new RoleInfo { RoleName = "访客" }));
            // 教师帐号 is one of the known names and already exists.
            Assert.Equal("角色[教师帐号]已存在，请重新输入！", role.Edit(new RoleInfo { RoleName = "教师帐号" }));
            Assert.Equal("", role.Edit(new RoleInfo { RoleName = "区县操作员" }));
            int id = new BLL.Role().GetModelByRoleName(null, "区县操作员").RoleID;
            // Giving the role a member first shows that Delete still removes a role that has
            // users.
            Assert.Equal("", role.SetRoleUser(id, NewStudent().UserID, 1));
            Assert.Equal("", role.Delete(id));
            Assert.Null(new BLL.Role().GetModel(null, id));
        }

        [Fact]
        public void OperationLogCountsTheDayAndKeepsOthersLogs()
        {
            // OperCount takes a yyyy-MM-dd day and returns the count as a string.
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            // Counting before and after tolerates logs written earlier today.
            int before = int.Parse(new BLL.OperLog().OperCount(null, today));
            Assert.Equal("", new BLL.OperLog().AddOrEdit(new OperLogInfo { UserID = 1, LoginID = "Admin", MenuName = "测试", OperType = 1, Describe = "记录" }));
            Assert.Equal(before + 1, int.Parse(new BLL.OperLog().OperCount(null, today)));
            // A day with no logs gives "0".
            Assert.Equal("0", new BLL.OperLog().OperCount(null, "2000-01-01"));

            // Page 1 with Limit 1, filtered by Key, yields a single matching log.
            DataTable page = new BLL.OperLog().GetList(new QueryInfo { Key = "记录", Page = 1, Limit = 1 });
            OperLogInfo log = new BLL.OperLog().GetModel(null, (int)page.Rows[0]["LogID"]);
            // Signed in as an account that wrote none of these logs, the edit is refused.
            Web.SignIn(999, "other", 1);
            Assert.Equal("对不起，您没有此操作权限！", Web.Controller(new OperLogController()).Edit(log));
        }

        [Fact]
        public void SmsSettingsAreSavedAndRegistrationStaysInForce()
        {
            MessController mess = Web.Controller(new MessController());
            // The current template is kept so that it can be written back at the end.
            SystemSetInfo settings = new BLL.SystemSet().GetModel(null, "MessSet");
            string template = settings.Col3;
            settings.Col3 = "[LoginID]/[Pwd]";
            Assert.Equal("", mess.Edit(settings));
            Assert.Equal("[LoginID]/[Pwd]", new BLL.SystemSet().GetModel(null, "MessSet").Col3);
            settings.Col3 = template;
            mess.Edit(settings);

            SystemSetInfo registration = new BLL.SystemSet().GetModel(null, "SoftReg");
            // Saving an invalid code still returns success. The report list then stays empty even
            // after RatedClass adds a class with a teacher and a student.
            registration.Col2 = "NOT-A-CODE";
            Assert.Equal("", Web.Controller(new RegistController()).Edit(registration));
            DatabaseTests.RatedClass("行政班", "班级教师");
            Assert.Empty(new BLL.UserQry().GetList(new QueryInfo { Page = 1, Limit = 10 }).Rows);
            // Col2 is written back as empty, not as the value read above.
            registration.Col2 = "";
            Web.Controller(new RegistController()).Edit(registration);
        }
    }
}
