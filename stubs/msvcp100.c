/* Stand-in for the msvcp100.dll members that GardaLin calls, for a 32-bit Linux process
 * (gcc -m32). std::_Container_base0 is the container base of a build without iterator
 * debugging: it tracks no iterators, so orphaning and swapping them change nothing. ThisCall,
 * as the Windows exports are; Mono maps the decorated names to these. */

struct container_base0;

void __attribute__((thiscall)) container_base0_orphan_all(struct container_base0 *self)
{
    (void)self;
}

void __attribute__((thiscall)) container_base0_swap_all(struct container_base0 *self,
    struct container_base0 *right)
{
    (void)self;
    (void)right;
}
