/*
 * Gathers the errors of a business entity and of its base entities into one new list for
 * reporting.
 */
using Silver.Core;

namespace Silver.BusinessEntities
{
   public class NotificationCollector
    {
       public NotificationCollector()
       {
       }

        /// <summary>
        /// compile an error list belonging to the entity and its base entities
        /// </summary>
        public Errors GetErrorList(BusinessEntity businessEntity)
        {
            // A null entity gives an empty list. Order is fixed: the entity's own errors, then for
            // each base entity its own errors followed by its data binder's errors; the source
            // lists are not changed.
            Errors notificationErrors = new Errors();
            if (businessEntity != null)
            {
                foreach (Error error in businessEntity.Errors)
                {
                    notificationErrors.Add(error);
                }
                foreach (BaseEntity baseEntity in businessEntity.BaseEntities)
                {
                    foreach (Error error in baseEntity.Errors)
                    {
                        notificationErrors.Add(error);
                    }
                    foreach (Error error in baseEntity.DataBinder.Errors)
                    {
                        notificationErrors.Add(error);
                    }
                }
            }

            return notificationErrors;
        }

    }
}
