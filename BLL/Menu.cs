/*
 * Menu rules wrap one DAL.Menu instance, and most methods pass straight through to it. AddOrEdit
 * keeps menu URLs in Link unique when one is given and lets only the creator edit a menu.
 * DeleteMenu also lets only the creator delete, and refuses a menu that has child menus. Both
 * return an empty string on success or the caught error text. GetListForEdit builds a JSON tree
 * for an editor by calling GetTreeJsonForEdit recursively over one DataTable from GetList, linking
 * rows through ParentID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace BLL
{
    /// <summary>
    /// 菜单管理
    /// </summary>
    public class Menu
    {
        private readonly DAL.Menu dal = new DAL.Menu();

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran, string link)
        {
            return dal.Exists(tran, link);
        }

        /// <summary>
        /// 添加
        /// </summary>
        public bool Add(object tran, Model.MenuInfo model)
        {
            return dal.Add(tran, model);
        }

        /// <summary>
        /// 修改
        /// </summary>
        public bool Update(object tran, Model.MenuInfo model)
        {
            return dal.Update(tran, model);
        }

        /// <summary>
        /// 删除
        /// </summary>
        public bool Delete(object tran, int menuId)
        {
            return dal.Delete(tran, menuId);
        }

        /// <summary>
        /// 获取Model
        /// </summary>
        public Model.MenuInfo GetModel(object tran, int menuId)
        {
            return dal.GetModel(tran, menuId);
        }

        /// <summary>
        /// 列表
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>数据集</returns>
        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }

        /// <summary>
        /// 添加或修改
        /// </summary>
        public string AddOrEdit(Model.MenuInfo model)
        {
            string strResult = "";
            try
            {
                // A MenuID of 0 adds a menu. The URL check is skipped for an empty Link, and on
                // edit it runs only when Link differs from the stored one in more than letter
                // case; changing /Home/Index to /home/index needs no lookup.
                if (model.MenuID == 0)
                {
                    //增加菜单
                    if (!string.IsNullOrEmpty(model.Link))
                    {
                        if (Exists(null, model.Link))
                        {
                            throw new Exception("Url[" + model.Link + "]已存在，请重新输入！");
                        }
                    }

                    //添加菜单
                    if (!Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }

                }
                else
                {
                    Model.MenuInfo old = GetModel(null, model.MenuID);

                    //只能编辑自己添加的
                    if (old.CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                    {
                        throw new Exception("对不起，您没有此操作权限！");
                    }

                    //修改菜单
                    if (!string.IsNullOrEmpty(model.Link))
                    {
                        if (old.Link.ToLower() != model.Link.ToLower())
                        {
                            if (Exists(null, model.Link))
                            {
                                throw new Exception("Url[" + model.Link + "]已存在，请重新输入！");
                            }
                        }
                    }

                    if (!Update(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.UpdateError);
                    }

                }
            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// 禁用或启用菜单
        /// </summary>
        public bool SetState(int menuId, int state)
        {
            return dal.SetState(menuId, state);
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        public string DeleteMenu(int menuId)
        {
            string strResult = "";
            // The owner check runs before the child check, so another user's menu reports the
            // permission message even when it has children.
            try
            {                
                //只能删除自己添加的
                if (new Menu().GetModel(null, menuId).CreateUserID != Convert.ToInt32(Model.SessionInfo.UserID))
                {
                    throw new Exception("对不起，您没有此操作权限！");
                }
                //下级菜单
                if (ExistsChildren(menuId))
                {
                    throw new Exception("存在下级菜单，不允许删除！");
                }
               
                //删除
                if (!Delete(null, menuId))
                {
                    throw new Exception(Utility.ErrorPrompt.DeleError);
                }
            }
            catch (Exception ex)
            {
                //返回错误信息
                strResult = new Tools().GetErrorInfo(ex);
            }

            return strResult;
        }

        /// <summary>
        /// 获取菜单DataTable
        /// </summary>
        public DataTable GetMenuList(int userId)
        {
            return dal.GetMenuList(userId);
        }

        /// <summary>
        /// 根据角色获取菜单DataTable
        /// </summary>
        public DataTable GetMenuListByRoles(int RoleId)
        {
            return dal.GetMenuListByRoles(RoleId);
        }

        /// <summary>
        /// 按树形结构给菜单赋值，返回json字符串
        /// </summary>
        public string GetListForEdit(Model.QueryInfo query)
        {
            string strMenu = "";

            DataTable dt = GetList(query);
           
            // The top-level menus (ParentID 0) are wrapped in one root node with id "0", the label
            // 顶级菜单 and open set to true, and the whole string then goes through
            // Tools.ConvertJsonString.
            strMenu = ("[{\"id\":\"0\",\"name\":\"顶级菜单\",\"open\":true,\"children\":[" + GetTreeJsonForEdit(0, dt) + "]}]");
            strMenu = new Tools().ConvertJsonString(strMenu);

            return strMenu;
        }

        /// <summary>
        /// 按树形结构给菜单赋值，返回json字符串
        /// </summary>
        public string GetTreeJsonForEdit(int pid, DataTable dt)
        {
            // Returns the comma-joined objects for the children of pid, or an empty string when
            // there are none. Each child calls this method again with its own MenuID, so the
            // recursion goes as deep as the tree and runs one Select over dt per visited node.
            StringBuilder strb = new StringBuilder();
            // Rows are filtered by ParentID and ordered by the Sort column, so siblings appear in
            // Sort order.
            DataRow[] dr = dt.Select("ParentID=" + pid, "Sort");
            if (dr.Length > 0)
            {
                foreach (DataRow row in dr)
                {
                    strb.Append("{");
                    strb.Append("\"id\":" + row["MenuID"]);
                    // MenuName is serialized with Json.NET, so quotes and backslashes in a name
                    // become an escaped JSON string, while MenuID is written raw as a number.
                    strb.Append(",\"name\":" + Newtonsoft.Json.JsonConvert.SerializeObject(row["MenuName"]));
                    strb.Append(",\"open\":true");

                    string childstr = GetTreeJsonForEdit(Convert.ToInt32(row["MenuID"]), dt);
                    // A children array is added only for rows that have child rows, so leaf nodes
                    // carry no children property. Rows 1 (ParentID 0) and 2 (ParentID 1) give a
                    // node 1 whose children hold node 2.
                    if (childstr != "")
                    {
                        strb.Append(",children:[");
                        strb.Append(childstr);
                        strb.Append("]");
                    }

                    strb.Append("},");
                }
                //移除最后一个逗号
                strb.Remove(strb.Length - 1, 1);
                // The Remove above drops the comma after the last object; it needs at least one
                // row, which this branch guarantees.
                return strb.ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 是否存在下级菜单
        /// </summary>
        public bool ExistsChildren(int menuId)
        {
            return dal.ExistsChildren(menuId);
        }

    }
}
