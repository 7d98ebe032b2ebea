using System.Collections;
namespace ALBELOR.Math {
/// <summary>
/// ListFilter makes use of the formel parser to handle queries like filter and sorts on array lists
/// </summary>
public class ListFilter {
	/// <summary>
	/// ListFilter instance, intended to be use for more than one ArrayList input
	/// </summary>
	/// <param name="root">the variable holding the actual value to query - must be the left operant of each expression of where and order, or the complete expression itself</param>
	/// <param name="where">the expression to filter the list</param>
	/// <param name="order">the expression to sort the list</param>
	public ListFilter(Expression root, Expression where, Expression order)
	{
		_Root = root;
		_Where = where;
		_Order = order;
	}
	/// <summary>
	/// Filter and sort method of instance
	/// </summary>
	public ArrayList Exec(ArrayList list)
	{
		return GetList(list, _Root, _Where, _Order);
	}
	/// <summary>
	/// static helper to get a list's items wich fit to a formel
	/// </summary>
	/// <param name="list">Input list</param>
	/// <param name="root">Variable holdomg the current item of the list while evaluating</param>
	/// <param name="where">Filter formel</param>
	/// <param name="order">Sort formel</param>
	/// <returns>filtered and sorted list</returns>
	public static ArrayList GetList(ArrayList list, Expression root, 
		Expression where, Expression order)
	{
		// The input list is never modified; a new list is always returned, even when both where
		// and order are null.
		ArrayList results=new ArrayList();
		if ((object)where==null) {
			results.AddRange(list);
		} else {
			foreach(object item in list) {
				// The current item is stored in the root variable so that where and order, which
				// reference root, evaluate against it; root keeps the last item afterwards.
				root.VarVal=item;
				if (where.ValBool) {
					results.Add(item);
				}
			}
		}
		
		if ((object)order!=null) {
			// Sorting also rebinds root.VarVal per comparison, so root is left holding whatever
			// item the sort compared last.
			ExpressionValueComparer cmp=new ExpressionValueComparer(root, order);
			results.Sort(cmp);
		}
		return results;
	}
	private Expression _Root;
	private Expression _Where;
	private Expression _Order;
}
}
