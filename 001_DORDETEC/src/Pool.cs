/*
 * Keeps spare instances on a list used as a stack: Obtain pops the last one or creates a new one
 * when the list is empty, and Release pushes one back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Pool<Ty>
where Ty : new() {
    List<Ty> list;
    int max;

    public Pool() : this(20, 500){}
    
    public Pool(int preallocate, int max) {
        list = new List<Ty>(preallocate);
        for (int i = 0; i < preallocate; i++) {
            list.Add(new Ty());
        }
        this.max = max;
    }
    
    public Ty Obtain() {
        if (list.Count > 0) {
            var item = list[list.Count-1];
            list.RemoveAt(list.Count-1);
            return item;
        }
        return new Ty();
    }
    
    public void Release(Ty val) {
        // Objects released beyond max are not kept and are left to the garbage collector.
        if (list.Count < max) {
            list.Add(val);
        }
    }
}
