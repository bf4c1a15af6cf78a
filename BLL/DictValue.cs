/*
 * Business layer for dictionary values and keys: DictValue passes reads and deletes through to the
 * data layer and reports save failures as a message, empty on success; DictKey just lists the
 * keys.
 */
using System;
using System.Data;

namespace BLL
{
    public class DictValue
    {
        private readonly DAL.DictValue dal = new DAL.DictValue();

        public bool Delete(object tran, int valueId)
        {
            return dal.Delete(tran, valueId);
        }

        public Model.DictValueInfo GetModel(object tran, int valueId)
        {
            return dal.GetModel(tran, valueId);
        }

        public DataTable GetList(Model.QueryInfo query)
        {
            return dal.GetList(query);
        }

        public string AddOrEdit(Model.DictValueInfo model)
        {
            string strResult = "";
            try
            {
                // A ValueID of 0 means a new value; no duplicate-name check is made before saving.
                if (model.ValueID == 0)
                {
                    if (!dal.Add(null, model))
                    {
                        throw new Exception(Utility.ErrorPrompt.AddError);
                    }
                }
                else if (!dal.Update(null, model))
                {
                    throw new Exception(Utility.ErrorPrompt.UpdateError);
                }
            }
            catch (Exception ex)
            {
                // Failures come back as the exception message rather than as a throw, so an empty
                // string means the save worked.
                strResult = new Tools().GetErrorInfo(ex);
            }
            return strResult;
        }
    }

    public class DictKey
    {
        private readonly DAL.DictKey dal = new DAL.DictKey();

        public DataTable GetAll()
        {
            return dal.GetAll();
        }
    }
}
