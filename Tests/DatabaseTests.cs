/*
 * Exercises the BLL classes directly, the way the controllers call them, against a database seeded
 * with an Admin account whose password is admin123 and with a menu tree. The constructor signs
 * each test in as the administrator, and each test creates its own records under names from
 * Web.Unique. Results are checked with the BLL's getters, with Count for raw row counts and with
 * Total for paged totals. RatedClass builds the class, subject, teacher, student and question that
 * the rating, report and delete tests share, and AdminTests reuses it. Success is an empty string
 * and refusal a message.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLL;
using Model;
using Newtonsoft.Json.Linq;
using Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The jobs through BLL as the controllers call it, over SqlConnection, the stand-in and PostgreSQL.
    /// </summary>
    public class DatabaseTests
    {
        public DatabaseTests()
        {
            Web.SignInAdmin();
        }

        private static int Total(DataTable page)
        {
            // Paged lists come in a DataSet that also holds a Page_TotalCount table. Its first
            // cell is the number of matches before paging, e.g. 2 when two users match but the
            // page holds one.
            return (int)page.DataSet.Tables["Page_TotalCount"].Rows[0][0];
        }

        internal static int Count(string sql, params object[] values)
        {
            // The values become @p0, @p1 and so on in the order given, so the SQL names them by
            // position.
            var parameters = values.Select((v, i) => new System.Data.SqlClient.SqlParameter("@p" + i, v)).ToArray();
            return (int)SQLHelper.ExecuteScalar(sql, parameters);
        }

        [Fact]
        public void LoginLooksUpTheEncryptedPasswordAndTheState()
        {
            User bll = new User();
            // Login matches both the login and the encrypted password; a password one character
            // short returns null.
            Assert.Equal("Admin", bll.GetModelByName("Admin", DESEncrypt.Encrypt("admin123")).LoginID);
            Assert.Null(bll.GetModelByName("Admin", DESEncrypt.Encrypt("admin12")));

            string login = Web.Unique("s");
            // Only LoginID and UserName are given, and the account comes back as type 2.
            Assert.Equal("", bll.AddOrEdit(new UserInfo { LoginID = login, UserName = "学生" }));
            UserInfo student = bll.GetModelByLoginID(login);
            Assert.Equal(2, student.Type);
            // Locking does not hide the account from the login lookup, which returns it with State
            // 0.
            Assert.True(bll.SetState(student.UserID, 0));
            // A new account's password is the last six characters of its login.
            Assert.Equal(0, bll.GetModelByName(login, DESEncrypt.Encrypt(login.Substring(login.Length - 6))).State);
        }

        [Fact]
        public void UserAddEditDeleteWithPagedList()
        {
            User bll = new User();
            // The bare unique key makes a Key search match only the two logins below.
            string key = Web.Unique("");
            Assert.Equal("", bll.AddOrEdit(new UserInfo { LoginID = "a" + key, UserName = "甲", Phone = "13800000001" }));
            Assert.Equal("", bll.AddOrEdit(new UserInfo { LoginID = "b" + key, UserName = "乙" }));
            // A duplicate login is refused with a message that names it.
            Assert.Equal("帐号[a" + key + "]已存在，请重新输入！", bll.AddOrEdit(new UserInfo { LoginID = "a" + key }));

            // Descending by login puts b… first and a… second, so page 2 of size 1 holds the a…
            // row while the total is 2.
            DataTable page = bll.GetList(new QueryInfo { Key = key, OrderField = "a.LoginID", OrderBy = "desc", Page = 2, Limit = 1 });
            Assert.Equal(2, Total(page));
            Assert.Equal("a" + key, page.Rows.Cast<DataRow>().Single()["LoginID"]);

            UserInfo model = bll.GetModelByLoginID("a" + key);
            model.UserName = "丙";
            // The model carries the existing UserID, so AddOrEdit updates it in place.
            Assert.Equal("", bll.AddOrEdit(model));
            Assert.Equal("丙", bll.GetModel(null, model.UserID).UserName);
            Assert.Equal("", bll.DeleteUser(model.UserID));
            Assert.Null(bll.GetModel(null, model.UserID));
        }

        [Fact]
        public void TeacherAddEditDeleteWithPagedList()
        {
            Teach bll = new Teach();
            string name = Web.Unique("t");
            // A unique teacher name makes the filtered total exactly 1.
            Assert.Equal("", bll.AddOrEdit(new TeachInfo { TeachName = name, Phone = "13800000002" }));
            DataTable page = bll.GetList(new QueryInfo { Key = name, Page = 1, Limit = 10 });
            Assert.Equal(1, Total(page));
            TeachInfo model = bll.GetModelByTeachName(null, name);
            model.Remark = "数学";
            Assert.Equal("", bll.AddOrEdit(model));
            Assert.Equal("数学", bll.GetModel(null, model.TeachID).Remark);
            Assert.Equal("", bll.DeleteTeach(model.TeachID));
            Assert.Null(bll.GetModel(null, model.TeachID));
        }

        [Fact]
        public void ClassAddEditDeleteWithPagedList()
        {
            Class bll = new Class();
            string name = Web.Unique("c");
            Assert.Equal("", bll.AddOrEdit(new ClassInfo { ClassName = name, ClassType = "行政班" }));
            DataTable page = bll.GetList(new QueryInfo { Key = name, Page = 1, Limit = 10 });
            Assert.Equal(1, Total(page));
            ClassInfo model = bll.GetModelByClassName(null, name);
            // Changing the type from 行政班 to 课后班 checks that ClassType is saved on edit.
            model.ClassType = "课后班";
            Assert.Equal("", bll.AddOrEdit(model));
            Assert.Equal("课后班", bll.GetModel(null, model.ClassID).ClassType);
            Assert.Equal("", bll.DeleteClass(model.ClassID));
            Assert.Null(bll.GetModel(null, model.ClassID));
        }

        [Fact]
        public void SubjectAddEditDeleteWithPagedList()
        {
            Subject bll = new Subject();
            string name = Web.Unique("s");
            Assert.Equal("", bll.AddOrEdit(new SubjectInfo { SubName = name }));
            Assert.Equal(1, Total(bll.GetList(new QueryInfo { Key = name, Page = 1, Limit = 10 })));
            SubjectInfo model = bll.GetModelBySubName(null, name);
            model.Remark = "必修";
            Assert.Equal("", bll.AddOrEdit(model));
            Assert.Equal("必修", bll.GetModel(null, model.SubID).Remark);
            Assert.Equal("", bll.DeleteSubject(model.SubID));
            Assert.Null(bll.GetModel(null, model.SubID));
        }

        [Fact]
        public void QuestionAddEditDeleteWithPagedList()
        {
            Temp bll = new Temp();
            string title = Web.Unique("q");
            // Other questions for 食堂 may already exist, so the total is taken before adding.
            int total = Total(bll.GetList(new QueryInfo { Key = "食堂", Page = 1, Limit = 10 }));
            Assert.Equal("", bll.AddOrEdit(new TempInfo { ObjType = "食堂", TitleText = title, QuesType = "意见建议" }));
            // The new title does not contain 食堂, so Key matches on a column other than the title.
            Assert.Equal(total + 1, Total(bll.GetList(new QueryInfo { Key = "食堂", Page = 1, Limit = 10 })));
            TempInfo model = bll.GetModelByTitleText(null, "食堂", title);
            // Appending ? gives a changed title, to check that edits are saved.
            model.TitleText += "?";
            Assert.Equal("", bll.AddOrEdit(model));
            Assert.Equal(title + "?", bll.GetModel(null, model.TempID).TitleText);
            Assert.Equal("", bll.DeleteTemp(model.TempID));
            Assert.Null(bll.GetModel(null, model.TempID));
        }

        /// <summary>A class of the given type with one subject, its teacher and one student, and a single-choice question.</summary>
        internal static (int classId, int subId, int teachId, int userId, int tempId) RatedClass(string classType, string objType)
        {
            // One unique key names every record, each with a one-letter prefix, so each can be
            // found again by name.
            string key = Web.Unique("");
            Assert.Equal("", new Class().AddOrEdit(new ClassInfo { ClassName = "c" + key, ClassType = classType }));
            int classId = new Class().GetClassID(null, "c" + key);
            Assert.Equal("", new Subject().AddOrEdit(new SubjectInfo { SubName = "s" + key }));
            int subId = new Subject().GetSubID(null, "s" + key);
            // ClassSub.AddOrEdit takes a TeachInfo with ClassID, SubID and a new teacher name; the
            // teacher is later found by that name.
            Assert.Equal("", new ClassSub().AddOrEdit(new TeachInfo { ClassID = classId, SubID = subId, TeachName = "t" + key }));
            // ClassUser.AddOrEdit takes a UserInfo with ClassID and creates the student in that
            // class.
            Assert.Equal("", new ClassUser().AddOrEdit(new UserInfo { ClassID = classId, LoginID = "u" + key, UserName = "学生" }));
            // There are two options: Opt1 is worth 5 and Opt2 is worth 1.
            Assert.Equal("", new Temp().AddOrEdit(new TempInfo { ObjType = objType, TitleText = "q" + key, QuesType = "单项选择", Opt1 = "好", Sco1 = 5, Opt2 = "差", Sco2 = 1 }));
            // The IDs are read back by name because the AddOrEdit calls return only a message.
            return (classId, subId, new Teach().GetTeachID(null, "t" + key), new User().GetModelByLoginID("u" + key).UserID, new Temp().GetTempID(null, objType, "q" + key));
        }

        [Fact]
        public void ClassSubjectsAndStudents()
        {
            var c = RatedClass("行政班", "班级教师");
            DataTable subjects = new ClassSub().GetList(new QueryInfo { ClassID = c.classId.ToString() });
            // One subject was assigned, so the list has a single row, carrying the new teacher.
            Assert.Equal(c.teachId, (int)subjects.Rows.Cast<DataRow>().Single()["TeachID"]);
            DataTable students = new ClassUser().GetList(new QueryInfo { ClassID = c.classId.ToString() });
            Assert.Equal(c.userId, (int)students.Rows.Cast<DataRow>().Single()["UserID"]);
            // The x in the ID list makes the batch fail with a message. The count below shows the
            // valid ID was not removed either.
            Assert.NotEqual("", new ClassUser().BatchDeleteClassUser(c.classId, c.userId + ",x"));
            Assert.Equal(1, Count("select count(*) from ClassUser where ClassID=@p0", c.classId));

            Assert.Equal("", new ClassUser().DeleteClassUser(c.classId, c.userId));
            Assert.Equal(0, new ClassUser().GetList(new QueryInfo { ClassID = c.classId.ToString() }).Rows.Count);
        }

        [Fact]
        public void RatingIsSavedAndCountedOnTheDashboard()
        {
            var c = RatedClass("行政班", "班级教师");
            // A second subject with its own teacher is added, so the rating below is the student's
            // first for that subject and teacher.
            string second = Web.Unique("");
            Assert.Equal("", new Subject().AddOrEdit(new SubjectInfo { SubName = "s" + second }));
            int subId = new Subject().GetSubID(null, "s" + second);
            Assert.Equal("", new ClassSub().AddOrEdit(new TeachInfo { ClassID = c.classId, SubID = subId, TeachName = "t" + second }));
            // A first rating on c.subId is saved before the dashboard counts are taken, so only
            // the later save changes them.
            Assert.Equal("", new User().AddOrEditScore(new ClassScoreInfo { ClassID = c.classId, SubID = c.subId, UserID = c.userId },
                new[] { c.tempId.ToString() }, new[] { "" }, new[] { "" }, new[] { "checked" }, new[] { "" }, new[] { "" }, new[] { "" }));
            // The dashboard counts come back as strings.
            int users = int.Parse(new UserQry().UserSubmi(null)), teachers = int.Parse(new TeachQry().TeachSubmi(null)), classes = int.Parse(new ClassQry().ClassSubmi(null));

            ClassScoreInfo score = new ClassScoreInfo { ClassID = c.classId, SubID = subId, UserID = c.userId };
            // The questions for 班级教师 come back as HTML, with each question's TempID in a value
            // attribute.
            string answer = new User().GetUserAnswerList(null, c.classId, subId, c.userId, "班级教师", "");
            Assert.Contains("value='" + c.tempId + "'", answer);
            // Opt1 is checked, so the score comes to Sco1, which is 5.
            Assert.Equal("", new User().AddOrEditScore(score, new[] { c.tempId.ToString() }, new[] { "" }, new[] { "checked" }, new[] { "" }, new[] { "" }, new[] { "" }, new[] { "" }));

            ClassScoreInfo saved = new User().GetScoreModelByKey(null, c.classId, subId, c.userId);
            Assert.Equal(5, saved.Score);
            Assert.Equal(1, saved.State);
            // TeachName comes from the teacher assigned to this class and subject, not from
            // c.teachId.
            Assert.Equal("t" + second, saved.TeachName);
            // Each of the three counts grows by one from the single new rating.
            Assert.Equal(users + 1, int.Parse(new UserQry().UserSubmi(null)));
            Assert.Equal(teachers + 1, int.Parse(new TeachQry().TeachSubmi(null)));
            Assert.Equal(classes + 1, int.Parse(new ClassQry().ClassSubmi(null)));
        }

        [Fact]
        public void ReportsKeepTheirColumnsAndHideTheRowsWhileUnregistered()
        {
            // Data is added first, so the empty results come from the unregistered state rather
            // than from an empty database.
            RatedClass("行政班", "班级教师");
            DataTable users = new UserQry().GetList(new QueryInfo { Page = 1, Limit = 10 });
            // The column list is checked on a table with no rows, so the shape holds even when
            // rows are hidden.
            Assert.Equal(new[] { "UserID", "LoginID", "UserName", "YingPing", "YiPing", "AvgSco", "CreateLoginID" }, users.Columns.Cast<DataColumn>().Select(col => col.ColumnName));
            Assert.Empty(users.Rows);
            Assert.Equal(0, Total(users));
            Assert.Empty(new TeachQry().GetList(new QueryInfo { Page = 1, Limit = 10 }).Rows);
            Assert.Empty(new ClassQry().GetList(new QueryInfo { Page = 1, Limit = 10 }).Rows);
            // The export lists are asked to sort by AvgSco, and they still return no rows.
            QueryInfo byAverage = new QueryInfo { OrderField = "AvgSco", OrderBy = "desc" };
            Assert.Empty(new UserQry().GetExportList(byAverage).Rows);
            Assert.Empty(new TeachQry().GetExportList(byAverage).Rows);
            Assert.Empty(new ClassQry().GetExportList(byAverage).Rows);
        }

        [Fact]
        public void MenuTreeForEditIsValidJson()
        {
            // The first node is the 顶级菜单 root. The seeded 基础数据 group, with 学生管理 first, sits under
            // it.
            JToken top = JArray.Parse(new Menu().GetListForEdit(new QueryInfo()))[0];
            Assert.Equal("顶级菜单", (string)top["name"]);
            JToken basics = top["children"][0];
            Assert.Equal("基础数据", (string)basics["name"]);
            Assert.Equal("学生管理", (string)basics["children"][0]["name"]);
        }

        [Fact]
        public void RoleMenusAreSetOnlyByTheRoleOwner()
        {
            Role role = new Role();
            // 学校管理员 is one of the role names that Role accepts.
            Assert.Equal("", role.AddOrEdit(new RoleInfo { RoleName = "学校管理员" }));
            int roleId = role.GetModelByRoleName(null, "学校管理员").RoleID;
            // Menus 4 and 5 give two RoleMenu rows.
            Assert.Equal("", new RoleMenu().SetRoleMenu(new List<int> { 4, 5 }, roleId));
            Assert.Equal(2, Count("select count(*) from RoleMenu where RoleID=@p0", roleId));

            // Account 999 did not create the role, so it may not change its menus, and the rows
            // stay as they were.
            Web.SignIn(999, "other", 1);
            Assert.Equal("对不起，您没有此操作权限！", new RoleMenu().SetRoleMenu(new List<int> { 6 }, roleId));
            Assert.Equal(2, Count("select count(*) from RoleMenu where RoleID=@p0", roleId));
            // Signing back in as administrator lets the role be deleted, freeing the name for a
            // later run.
            Web.SignInAdmin();
            Assert.Equal("", role.DeleteRole(roleId));
        }

        [Fact]
        public void DeletingIsRefusedForSubjectsInUseAndForOtherUsersRecords()
        {
            var c = RatedClass("行政班", "班级教师");
            // RatedClass assigned the subject to the class, so it is in use.
            Assert.Equal("当前科目在班级科目中引用，不能删除！", new Subject().DeleteSubject(c.subId));

            // Account 999 created neither record, so both deletes are refused and the class
            // remains.
            Web.SignIn(999, "other", 1);
            Assert.Equal("对不起，您没有此操作权限！", new Class().DeleteClass(c.classId));
            Assert.Equal("对不起，您没有此操作权限！", new User().DeleteUser(c.userId));
            Assert.NotNull(new Class().GetModel(null, c.classId));
        }

        [Fact]
        public void DeletingATeacherRemovesItsClassSubjectsScoresAndAnswers()
        {
            // This test uses the 课后班 class type with 课后教师 questions.
            var c = RatedClass("课后班", "课后教师");
            ClassScoreInfo score = new ClassScoreInfo { ClassID = c.classId, SubID = c.subId, UserID = c.userId };
            // The rating with its answer gives the teacher's deletion a score and an answer to
            // remove.
            Assert.Equal("", new User().AddOrEditScore(score, new[] { c.tempId.ToString() }, new[] { "" }, new[] { "" }, new[] { "checked" }, new[] { "" }, new[] { "" }, new[] { "" }));

            // Deleting the teacher clears the class's subject assignment and the scores and
            // answers given under it; Count checks the raw tables.
            Assert.Equal("", new Teach().DeleteTeach(c.teachId));
            Assert.Equal(0, Count("select count(*) from ClassSub where ClassID=@p0", c.classId));
            Assert.Equal(0, Count("select count(*) from ClassScore where ClassID=@p0", c.classId));
            Assert.Equal(0, Count("select count(*) from UserAnswer where ClassID=@p0", c.classId));
        }
    }
}
