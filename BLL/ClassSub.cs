/*
 * Business rules for the class–subject link, where each link row carries a teacher and is read and
 * written as a TeachInfo. Plain CRUD calls go straight to DAL.ClassSub. AddOrEdit, Import and the
 * delete methods combine the link with the Teach and Subject records, and report failure as a
 * message string that is empty on success. AddOrEdit passes null instead of a transaction. The
 * delete and import paths open one Transaction, pass its handle to every call, and commit or roll
 * back once at the end.
 */
using Model;
using System;
using Utility;
using System.Data;


namespace BLL
{
    /// <summary>
    /// 实体对象访问
    /// </summary>
	public class ClassSub
	{
        private readonly DAL.ClassSub dal = new DAL.ClassSub();

		#region 获取List方法

        /// <summary>
        /// 是否存在
        /// </summary>
        public bool Exists(object tran,string classId, string subId)
        {
            return dal.Exists(tran,classId, subId);
        }

        /// <summary>
        /// 增加一条数据   
        /// </summary>
        public bool Add(object tran,TeachInfo model)
        {
            return dal.Add(tran,model);
        }

        /// <summary>
        /// 更新一条数据 
        /// </summary>
        public bool Update(object tran,TeachInfo model)
        {
            return dal.Update(tran, model);
        }
        
        /// <summary>
        /// 删除一条数据 
        /// </summary>
        public bool Delete(object tran,int classId,int subId)
        {
            return dal.Delete(tran, classId,subId);
        }

        /// <summary>
        /// 得到一个对象实体 
        /// </summary>
        public TeachInfo GetModel(object tran,int classId,int subId)
        {
            return dal.GetModel(tran, classId,subId);
        }

        /// <summary>
        /// 获取数据列表
        /// </summary>
        public DataTable GetList(QueryInfo query)
        {
            return dal.GetList(query);
        }
        
         /// <summary>
        /// 增加或修改保存
        /// </summary>
        public string AddOrEdit(TeachInfo model)
        {
            // An empty string means success. Every validation or storage failure is thrown inside
            // the try and turned into the returned text by Tools.GetErrorInfo, so callers test for
            // an empty result rather than catching anything.
            string info = "";
            try
            {
                // ClassID or SubID of 0 means nothing was chosen. Both are checked before any
                // write, so a half-filled form changes no data.
                if(model.ClassID==0) throw new Exception("[班级名称]不能为空，请重新选择！");
                if (model.SubID == 0) throw new Exception("[科目名称]不能为空，请重新选择！");
                // TeachID 0 selects the add path. The teacher is matched by name, not by ID, so
                // entering an existing teacher's name reuses that teacher.
                if (model.TeachID == 0)
                {
                    #region 增加
                    Model.TeachInfo modelT = new Teach().GetModelByTeachName(null,model.TeachName);
                    // When a teacher with this name already exists, this class–subject pair must
                    // not be linked yet; if it is, the subject's name is reported. Otherwise the
                    // stored teacher row is overwritten with the submitted fields under the found
                    // TeachID.
                    if (modelT != null)
                    {
                        if (Exists(null, model.ClassID.ToString(), model.SubID.ToString()))
                        {
                            throw new Exception("[" + new Subject().GetModel(null,model.SubID).SubName + "]已存在，请重新选择！");
                        }
                        model.TeachID = modelT.TeachID;
                        if (!new Teach().Update(null, model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                    }
                    else
                    {
                        // No teacher has this name, so a new one is inserted. Add returns only a
                        // bool, so the new ID is fetched by name below.
                        if (!new Teach().Add(null, model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    model.ClassID = model.ClassID;
                    model.SubID = model.SubID;
                    // Reads the teacher again by name to get the ID for both branches, which
                    // relies on teacher names being unique. If no row is found, .TeachID throws
                    // and the result becomes the error message.
                    model.TeachID = new Teach().GetModelByTeachName(null, model.TeachName).TeachID;
                    // Inserts the link when the class–subject pair is absent, and otherwise
                    // re-points it at this teacher. In the existing-teacher branch an existing
                    // pair has already thrown, so only a newly added teacher can reach the update.
                    if (!Exists(null, model.ClassID.ToString(), model.SubID.ToString()))
                    {
                        if (!Add(null,model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    else
                    {
                        if (!Update(null, model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                    }
                    #endregion
                }
                else
                {
                    #region 修改
                    // Edit path. A rename is rejected only when the new name differs
                    // case-insensitively from the current one and the name already exists.
                    // Changing only the letter case of the same name passes.
                    Model.TeachInfo modelT = new Teach().GetModel(null,model.TeachID);
                    if (!string.IsNullOrEmpty(model.TeachName) && modelT.TeachName.ToLower() != model.TeachName.ToLower() && new Teach().Exists(null,model.TeachName))
                    {
                        throw new Exception("[" + model.TeachName + "]已存在，请重新输入！");
                    }
                    if (!new Teach().Update(null,model))
                    {
                        throw new Exception(ErrorPrompt.UpdateError);
                    }
                    model.ClassID = model.ClassID;
                    model.SubID = model.SubID;
                    model.TeachID = model.TeachID;
                    // Unlike the add path, an existing pair is not an error here. The link is
                    // updated to this TeachID, which moves the subject to this teacher within the
                    // class.
                    if (!Exists(null, model.ClassID.ToString(), model.SubID.ToString()))
                    {
                        if (!Add(null,model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    else
                    {
                        if (!Update(null,model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }

        
        /// <summary>
        /// 删除
        /// </summary>
        public string DeleteClassSub(int classId,int subId)
        {
            string info = "";
            // The answers, the scores and the link itself are all deleted under one transaction
            // handle, so they are removed together or, on an exception, not at all.
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                //删除班级科目的所有答卷
                if (!new Class().DeleteSubAnswer(tran,classId, subId))
                {
                }
                //删除班级科目的考试成绩
                if (!new Class().DeleteSubScore(tran,classId, subId))
                {
                }
                // The boolean results of the three deletes are not acted on. A false return still
                // falls through to Commit; only an exception reaches the rollback.
                if (!Delete(tran, classId,subId))
                {
                }
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                // Undoes everything done under this handle, then turns the exception into the
                // returned message.
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
        
        /// <summary>
        /// 批量删除
        /// </summary>
        public string BatchDeleteClassSub(int classId,string ids)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                // ids is a comma-separated list of subject IDs for the one class. For example,
                // "3,7" clears the answers, scores and link for subject 3 and then for subject 7.
                // An empty or non-numeric entry, such as the one a trailing comma produces, makes
                // Convert.ToInt32 throw, and that rolls back every subject already processed in
                // this call.
                string[] idList = ids.Split(',');
                for (int i = 0; i < idList.Length; i++)
                {
                    //删除班级科目的所有答卷
                    if (!new Class().DeleteSubAnswer(tran, classId, Convert.ToInt32(idList[i])))
                    {
                    }
                    //删除班级科目的考试成绩
                    if (!new Class().DeleteSubScore(tran, classId, Convert.ToInt32(idList[i])))
                    {
                    }
                    //删除班级科目
                   if (!Delete(tran,classId,Convert.ToInt32(idList[i])))
                    {
                    }
                }
                // One commit after the loop, so the batch is all-or-nothing with respect to
                // exceptions.
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }


        /// <summary>
        /// 导入
        /// </summary>
        public string Import(string classId, DataTable dt)
        {
            string info = "";
            Transaction transModle = new Transaction();
            object tran = transModle.CreatTransaction();
            try
            {
                // Each row is read by the columns 班级科目, 教师姓名, 手机号码 and 备注. A missing column throws
                // and rolls back every row imported so far.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    Model.SubjectInfo modelSubject = new Model.SubjectInfo();
                    //添加科目
                    Subject bllSubject = new Subject();
                   // Subjects are matched by name. An unknown name is inserted first; the SubID is
                   // then read back by name for both new and existing subjects, through the same
                   // transaction handle.
                   if (!bllSubject.Exists(tran, dt.Rows[i]["班级科目"].ToString()))
                    {
                        modelSubject.SubName = dt.Rows[i]["班级科目"].ToString();
                        if (!bllSubject.Add(tran, modelSubject))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                    }
                    modelSubject.SubID = bllSubject.GetModelBySubName(tran, dt.Rows[i]["班级科目"].ToString()).SubID;
                    //添加教师
                    Model.TeachInfo modelTemp = new Teach().GetModelByTeachName(tran, dt.Rows[i]["教师姓名"].ToString());
                    // A fresh TeachInfo is built for each row, so values from one row cannot carry
                    // into the next.
                    Model.TeachInfo model = new Model.TeachInfo();
                    // Unknown teacher name: the teacher is inserted from the row, its ID is
                    // fetched by name, and the link for this class and subject is inserted or
                    // updated.
                    if (modelTemp == null)
                    {
                        model.TeachName = dt.Rows[i]["教师姓名"].ToString();
                        model.Phone = dt.Rows[i]["手机号码"].ToString();
                        model.Remark= dt.Rows[i]["备注"].ToString();
                        if (!new Teach().Add(tran, model))
                        {
                            throw new Exception(ErrorPrompt.AddError);
                        }
                        // classId arrives as text and is converted here. A non-numeric value
                        // throws and rolls back the whole import.
                        model.ClassID = Convert.ToInt32(classId);
                        model.SubID = modelSubject.SubID;
                        model.TeachID = new Teach().GetModelByTeachName(tran, model.TeachName).TeachID;
                        if (!Exists(tran, model.ClassID.ToString(), model.SubID.ToString()))
                        {
                            if (!Add(tran,model))
                            {
                                throw new Exception(ErrorPrompt.AddError);
                            }
                        }
                        else
                        {
                           if (!Update(tran,model))
                            {
                                throw new Exception(ErrorPrompt.UpdateError);
                            }
                        }

                    }
                    else
                    {
                        // Known teacher: the row's name, phone and remark overwrite the stored
                        // values under the existing TeachID, and the link is then inserted or
                        // re-pointed. If two rows name the same subject, the second one updates
                        // the link, so the later row's teacher wins.
                        model.TeachID = modelTemp.TeachID; 
                        model.TeachName = dt.Rows[i]["教师姓名"].ToString();
                        model.Phone = dt.Rows[i]["手机号码"].ToString();
                        model.Remark = dt.Rows[i]["备注"].ToString();
                      if (!new Teach().Update(tran, model))
                        {
                            throw new Exception(ErrorPrompt.UpdateError);
                        }
                        model.ClassID = Convert.ToInt32(classId);
                        model.SubID = modelSubject.SubID;
                        model.TeachID = model.TeachID;
                        if (!Exists(tran, model.ClassID.ToString(), model.SubID.ToString()))
                        {
                            if (!Add(tran,model))
                            {
                                throw new Exception(ErrorPrompt.AddError);
                            }
                        }
                        else
                        {
                           if (!Update(tran,model))
                            {
                                throw new Exception(ErrorPrompt.UpdateError);
                            }
                        }
                    }
                }
                // A single commit after all rows, so an exception on any row discards the changes
                // of the whole table.
                transModle.Commit(tran);
            }
            catch (Exception ex)
            {
                transModle.Rollback(tran);
                info = new Tools().GetErrorInfo(ex);
            }
            return info;
        }
        
     /// <summary>
        /// 导出获取数据列表
        /// </summary>
        public DataTable GetExportList(QueryInfo query)
        {
            // Passes the query straight to the data layer, with no registration flag.
            return dal.GetExportList(query);
        }
        #endregion
	}
}
