/*
 * Business layer for links between users and menus. Most methods hand their arguments straight to
 * DAL.UserMenu, passing along the transaction object the caller supplies. SetMenu replaces all of
 * a user's menu rows in one transaction: it deletes the old rows, batch-inserts the new ones, then
 * commits or rolls back and returns the error text. GetLeftMenu turns a flat menu DataTable, whose
 * rows link to their parent through ParentID, into nested layui navigation HTML by recursing on
 * ParentID.
 */
using DAL;
using Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace BLL
{
    /// <summary>
    /// 用户与菜单关系
    /// </summary>
   public class UserMenu
    {
       private readonly DAL.UserMenu dal = new DAL.UserMenu();

       /// <summary>
       /// 根据菜单判断是否已经存在关联用户
       /// </summary>
       /// <param name="tran">Transaction对象</param>
       /// <param name="menuId">菜单编号</param>
       /// <returns>true/false</returns>
       public bool Exists(object tran, int menuId)
       {
           return dal.Exists(tran, menuId);
       }

       /// <summary>
       /// 批量增加操作
       /// </summary>
       /// <param name="tran">Transaction对象</param>
       /// <param name="sql">传入参数</param>
       /// <returns>成功/失败</returns>
       public bool BatchAdd(object tran, string sql)
       {
           return dal.BatchAdd(tran, sql);
       }

       /// <summary>
       /// 删除
       /// </summary>
       /// <param name="tran">Transaction对象</param>
       /// <param name="userId">用户编号</param>
       /// <returns>成功/失败</returns>
       public bool Delete(object tran, int userId)
       {
           return dal.Delete(tran, userId);
       }

       /// <summary>
       /// 根据查询对象查询数据
       /// </summary>
       /// <param name="query">查询条件</param>
       /// <returns>DataTable上结果集</returns>
       public DataTable GetList(QueryInfo query)
       {
           return dal.GetList(query);
       }

       /// <summary>
       /// 设置菜单权限
       /// </summary>
        /// <param name="menuId">菜单编号</param>
        /// <param name="userId">用户编号</param>
        /// <returns>错误信息，成功时为空</returns>
       public string SetMenu(List<int> menuId, int userId)
       {
           // An empty msg means success. The transaction is created before the try block so the
           // catch can roll it back.
           string msg = ""; Transaction ts = new Transaction(); object objTran = ts.CreatTransaction();
           try
           {
               //删除旧的权限
               if (!Delete(objTran, userId)) { throw new Exception("删除用户菜单权限失败！"); }

               // A null list leaves the user with no menu rows: the delete is committed and
               // nothing is inserted.
               if (menuId != null)
               {
                   string sql = "";
                   for (int i = 0; i < menuId.Count; i++)
                   {
                       // One statement is appended per menu id. For userId 5 and menus [2,7] this
                       // builds "insert into UserMenu(UserID,MenuID) values (5,2);insert into
                       // UserMenu(UserID,MenuID) values (5,7);".
                       sql += string.Format("insert into UserMenu(UserID,MenuID) values ({0},{1});", userId, menuId[i]);
                   }
                   if (!BatchAdd(objTran, sql)) { throw new Exception("保存用户菜单权限失败！"); }
               }

               //提交
               ts.Commit(objTran);
           }
           catch (Exception ex)
           {
               // A false return from Delete or BatchAdd is turned into an exception, so it also
               // lands here. The rollback undoes the delete, leaving the old rows in place.
               ts.Rollback(objTran);
               msg = (new Tools()).GetErrorInfo(ex);
           }

           return msg;
       }

        /// <summary>
        /// 根据查询对象查询数据包含菜单编号
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <returns>DataTable上结果集</returns>
       public DataTable GetUserMenuList(QueryInfo query)
       {
           return dal.GetUserMenuList(query);
       }

       private int flag = 0;

       /// <summary>
       /// 动态拼出左侧菜单
       /// </summary>
       /// <param name="pid">父ID</param>
       /// <param name="dt">datatable</param>
       /// <param name="level">层级</param>
       /// <returns>菜单HTML</returns>
       public string GetLeftMenu(
           int pid, //父菜单ID
           DataTable dt,
           int level
           )
       {
           // Indents nested entries by two non-breaking spaces per level, so level 2 gives four.
           string space = ""; for (int i = 0; i < level; i++) { space += "&nbsp;&nbsp;"; }

           StringBuilder str = new StringBuilder();
           // Children of pid, ordered by Sort. If there are none, the loop is skipped and an empty
           // string is returned.
           DataRow[] rows = dt.Select("ParentID=" + pid, "Sort");
           foreach (var row in rows)
           {
               //判断每个节点下是否有子节点,如果有继续构建子节点
               int cNodeCount = dt.Select("ParentID=" + row["MenuID"]).Length;
               // A row that has children is rendered as a clickable header with a dl of children.
               // A row without children is rendered as a link.
               if (cNodeCount > 0) 
               {
                   if (level == 0)
                   {
                       // The children are rendered with level 1, so they come out as dd elements.
                       // Level is reset to 0 afterwards so the next top-level sibling is again
                       // rendered as li.
                       level++;
                       if (flag == 0)
                       {
                           flag++;
                           str.Append("<li class='layui-nav-item layui-nav-itemed'>");
                       }
                       else
                       {
                           str.Append("<li class='layui-nav-item layui-nav-itemed'>");
                       }
                       str.Append("  <a href='javascript:;'>");
                       str.Append("    <i class='" + row["Icon"] + "'></i>&nbsp;&nbsp;");
                       str.Append(row["MenuName"] + "</a>");
                       // Turns any li in the recursive output into dd and removes the top-level
                       // class, so children fit inside the dl.
                       str.Append("  <dl class='layui-nav-child'>"
                            + GetLeftMenu((int)row["MenuID"], dt, level).Replace("<li", "<dd").Replace("</li>", "</dd>").Replace("class='layui-nav-item'", "") + "</dl>");
                       str.Append("</li>");
                       level = 0;
                   }
                   else
                   {
                       str.Append("<dd>");
                       str.Append("  <a href='javascript:;'>");
                       str.Append(space + "    <i class='" + row["Icon"] + "'></i>&nbsp;&nbsp;");
                       str.Append(row["MenuName"] + "</a>");
                       // Passes level + 1 without changing level, so later siblings keep this
                       // row's indentation.
                       str.Append("  <dl class='layui-nav-child'>" 
                           + GetLeftMenu((int)row["MenuID"], dt, level + 1).Replace("<li", "<dd").Replace("</li>", "</dd>").Replace("class='layui-nav-item'", "") + "</dl>");
                       str.Append("</dd>");
                   }
               }
               else
               {
                   if (level == 0)
                   {
                       str.Append("<li class='layui-nav-item'>");
                       // A non-empty link gets ".." prepended, so "/a/b.aspx" becomes
                       // "../a/b.aspx". An empty link stays empty.
                       str.Append("  <a href='javascript:;' lay-href='" + (row["Link"].ToString().Trim() == "" ? "" : "..") + row["Link"].ToString().Trim() + "'>");
                       str.Append("    <i class='" + row["Icon"] + "'></i>&nbsp;&nbsp;");
                       str.Append(row["MenuName"] + "</a>");
                       str.Append("</li>");
                   }
                   else
                   {
                       str.Append("<dd>");
                       str.Append("  <a href='javascript:;' lay-href='" + (row["Link"].ToString().Trim() == "" ? "" : "..") + row["Link"].ToString().Trim() + "'>");
                       // The space indent is applied only to nested leaves, never to top-level
                       // items.
                       str.Append(space + "    <i class='" + row["Icon"] + "'></i>&nbsp;&nbsp;");
                       str.Append(row["MenuName"] + "</a>");
                       str.Append("</dd>");
                   }
               }
           }
           return str.ToString();
       }
    }
}
